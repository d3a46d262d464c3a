/*
 * Builds the rows of sub-elements shown for the selected link element. UpdateResults runs from the
 * constructor and again whenever the current result reports a new SelectedLinkElementCore. Each
 * run clears GroupElementsList, walks the selected element's SubLinkElements, skips hidden ones,
 * and for each visible one formats position, loss and, for connectors, reflectance, builds a
 * sub-element core and validates loss and reflectance against thresholds. AddGroupElementsList
 * appends one row and raises RefreshGroupSubElements after every row, so a handler runs once per
 * visible sub-element.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Easy.MessageHub;
using Ralsanex.Olm;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using static Ralsanex.TestFlow.Plugin.OLX.Model.GroupElementsModel;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
	public class GroupElementsViewModel : BaseViewModel
	{
		/// <summary>
		/// Raised after each row is added, not once per rebuild; the handler gets no arguments and
		/// must read GroupElementsList itself.
		/// </summary>
		public delegate void RefreshGroupSubElement();
		public event RefreshGroupSubElement RefreshGroupSubElements;

		private const string separtor = "/";

		public ObservableCollection<GroupElementsModel> GroupElementsList
		{
			get { return Get<ObservableCollection<GroupElementsModel>>(); }
			private set { Set(value); }
		}

		/// <summary>
		/// True when the selected element has any sub-elements, hidden ones included, since the
		/// full count is compared with zero.
		/// </summary>
		public bool DisplayGroupDetails
		{
			get { return Get<bool>(); }
			private set { Set(value); }
		}

		public string SubElements { get { return Resources.Resources.SubElements; } }

		/// <summary>
		/// Overwritten for every visible sub-element during a rebuild, so afterwards it holds the
		/// core of the last visible one.
		/// </summary>
		public LinkElementCore SubLinkElementCore
		{
			get { return Get<LinkElementCore>(); }
			private set { Set(value); }
		}

		private readonly IOffJobResultService resultsService;
		private readonly IDistanceUnitService distanceUnitService;

		public GroupElementsViewModel(IOffJobResultService resultsService, IDistanceUnitService distanceUnitService, IMessageHub messageHub) : base(messageHub)
		{
			this.resultsService = resultsService;
			this.distanceUnitService = distanceUnitService;

			GroupElementsList = new ObservableCollection<GroupElementsModel>();

			// Fills the list once; the PropertyChanged subscription is only made if a result is
			// already current.
			UpdateCurrentMeasure();

		}

		void CurrentMeasure_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (resultsService.CurrentResult != null)
			{

				switch (e.PropertyName)
				{
					case "SelectedLinkElementCore":
						UpdateResults();
						break;
				}
			}
		}

		void UpdateCurrentMeasure()
		{
			if (resultsService.CurrentResult != null)
			{
				resultsService.CurrentResult.PropertyChanged += CurrentMeasure_PropertyChanged;
				UpdateResults();
			}
		}

		void UpdateResults()
		{
			// With no result or no measurement the list is not cleared and keeps its previous
			// rows.
			if (resultsService.CurrentResult != null && resultsService.CurrentResult.OlmMeasurement != null)
			{
				int subFiberIndex = 0;
				bool isConnector = false;
				bool isLastElement = false;
				string subType = string.Empty;
				string SubIndex = string.Empty;
				string Position = string.Empty;
				string Loss = string.Empty;
				string Reflectance = string.Empty;
				string ScaledUnit = string.Empty;

				Distance positionValue = (Distance)double.NaN;
				Loss lossValue = (Loss)double.NaN;
				Reflectance reflectanceValue = (Reflectance)double.NaN;

				OtdrFormatter.CurrentFormatter.DistanceUnit = distanceUnitService.CurrentUnit;

				// Clearing first makes each rebuild replace the rows rather than extend them, and
				// leaves the list empty when the new selection is null.
				GroupElementsList.Clear();

				LinkElement linkElement = resultsService.CurrentResult.SelectedLinkElement;

				if (linkElement != null)
				{
					int subfiberCount = resultsService.CurrentResult.SelectedLinkElement.SubLinkElements.Count;
					if (subfiberCount != 0)
					{ DisplayGroupDetails = true; }
					else
					{ DisplayGroupDetails = false; }

					foreach (SubLinkElement item in linkElement.SubLinkElements)
					{
						if (!item.Hidden)
						{
							subType = item.Type.ToString();
							// Counts visible items only; with 3 visible sub-elements, the third
							// reaches subfiberCount and gets the last-row flag.
							subFiberIndex++;

							if (subFiberIndex == subfiberCount)
								isLastElement = true;

							positionValue = new Distance(item.Position);

							// The format call also returns the unit it chose, passed with each row
							// as its scaled unit.
							ScaledUnit = positionValue.ToString("W5", null, out var LengthUnit);
							Position = ScaledUnit;

							lossValue = new Loss(item.HighestLoss);

							Loss = lossValue.ToString("G2", OtdrFormatter.CurrentFormatter);

							// Created per visible sub-element and shared by the core builder and
							// both verdict checks below.
							ThresholdsValidator tvalidator = ThresholdsValidator.Create(resultsService.CurrentResult.OlmMeasurement);

							SubLinkElementCore = LinkElementBuilder.BuildSubLinkElement(resultsService.CurrentResult, linkElement, item, tvalidator);

							TestVerdict statusVerdict = SubLinkElementCore.TestVerdict;

							// These stay None when the sub-element has no worst loss or worst
							// reflectance event.
							TestVerdict lossVerdict = TestVerdict.None;
							TestVerdict reflectanceVerdict = TestVerdict.None;

							string testMessage = SubLinkElementCore.TextInfo;

							if (item.WorstLoss != null)
							{
								lossVerdict = tvalidator.GetValidator(item.WorstLoss.Wavelength).ValidateLoss(linkElement, item, item.WorstLoss.PhysicalEvent.Loss).ToTestVerdict();
							}

							if (item.WorstReflectance != null)
							{
								// Saturation is read from the status bits of the worst reflectance
								// event and passed to the validator with the value.
								reflectanceVerdict = tvalidator.GetValidator(item.WorstReflectance.Wavelength).ValidateReflectance(linkElement, item, item.WorstReflectance.PhysicalEvent.Reflectance, (item.WorstReflectance.PhysicalEvent.Status & OtdrStatus.Saturated) == OtdrStatus.Saturated).ToTestVerdict();
							}

							// Reset per item so a fiber row never inherits the previous
							// connector's reflectance text.
							isConnector = false;
							Reflectance = string.Empty;

							if (item.Type == LinkElementType.Connector)
							{
								isConnector = true;
								// Takes the status of the first physical event whose reflectance
								// equals the highest one; with no match FirstOrDefault gives the
								// default status.
								reflectanceValue = new Reflectance(item.HighestReflectance, item.PhysicalEvents.Where(e => e.PhysicalEvent.Reflectance == item.HighestReflectance).Select(e => e.PhysicalEvent.Status).FirstOrDefault());

								Reflectance = reflectanceValue.ToString("G1", OtdrFormatter.CurrentFormatter);
							}

							else if (item.Type == LinkElementType.Fiber)
							{ isConnector = false; }

							AddGroupElementsList(SubLinkElementCore, subType, isConnector, testMessage, Position, Loss, Reflectance, statusVerdict, lossVerdict, reflectanceVerdict, isLastElement, LengthUnit.ToString());
						}
					}
				}
			}
		}

		private void AddGroupElementsList(LinkElementCore subLinkElementCore, string subType, bool isConnector, string subElementIndex, string positionValue, string lossValue, string reflectanceValue
			, TestVerdict statusVerdict, TestVerdict lossVerdict, TestVerdict refelectanceVerdict, bool isLastElement, string scaledUnit)
		{
			var groupElementsList = new GroupElementsModel
			{
				SubLinkElementCore = subLinkElementCore,
				SubType = subType,
				IsConnector = isConnector,
				SubElementIndex = subElementIndex,
				PositionValue = positionValue,
				LossValue = lossValue,
				ReflectanceValue = reflectanceValue,
				StatusVerdict = statusVerdict,
				LossVerdict = lossVerdict,
				RefelectanceVerdict = refelectanceVerdict,
				IsLastElement = isLastElement,
				ScaledUnit = scaledUnit,
			};
			GroupElementsList.Add(groupElementsList);

			// Skips raising the event when no handler is attached.
			if (RefreshGroupSubElements != null)
				RefreshGroupSubElements();
		}
	}
}
