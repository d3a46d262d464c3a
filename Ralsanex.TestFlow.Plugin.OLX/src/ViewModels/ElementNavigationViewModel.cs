/*
 * Backs the previous/next element navigation for the current measurement result. The two commands
 * either leave the current application state, when nothing is loaded outside on-job mode, or ask
 * the result to move its selection. The result then raises PropertyChanged for
 * SelectedLinkElementCore, which reaches CurrentMeasure_PropertyChanged and reruns UpdateResults.
 * UpdateResults publishes the selected element, the formatted gaps to its neighbours and whether
 * each neighbour exists. The only subscription is made once, in the constructor, against whichever
 * result is current at that time.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Runtime.InteropServices.ComTypes;
using Easy.MessageHub;
using Ralsanex.Olm;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
	public class ElementNavigationViewModel : BaseViewModel
	{
		public ICommand PreviousElementCommand { get; }
		public ICommand NextElementCommand { get; }

		public LinkElementCore LinkElement
		{
			get { return Get<LinkElementCore>(); }
			private set { Set(value); }
		}

		/// <summary>
		/// True only when the result has a previous element; set last in UpdateResults so the view
		/// can enable or disable the matching command.
		/// </summary>
		public bool IsPreviousElementAvailable
		{
			get { return Get<bool>(); }
			private set { Set(value); }
		}

		public bool IsNextElementAvailable
		{
			get { return Get<bool>(); }
			private set { Set(value); }
		}

		/// <summary>
		/// Gap from the selected element back to the previous one, as text from the shared OTDR
		/// formatter; empty when there is no previous element or no measurement.
		/// </summary>
		public string PreviousElementDistance
		{
			get { return Get<string>(); }
			private set { Set(value); }
		}

		public string NextElementDistance
		{
			get { return Get<string>(); }
			private set { Set(value); }
		}

		private readonly IOffJobResultService resultsService;
		private readonly IDistanceUnitService distanceUnitService;
		private IOlxSessionManager olxSessionManager;
		private ApplicationStates appStates;
		public ElementNavigationViewModel(ApplicationStates appStates, IOlxSessionManager olxSessionManager, IOffJobResultService resultsService, IDistanceUnitService distanceUnitService, IMessageHub messageHub) : base(messageHub)
		{
			this.distanceUnitService = distanceUnitService;
			this.resultsService = resultsService;
			this.appStates = appStates;
			this.olxSessionManager = olxSessionManager;

			PreviousElementCommand = new Command(AskForPreviousElement);
			NextElementCommand = new Command(AskForNextElement);
			
			// Runs once so the properties are filled before the view binds; if no result is
			// current yet, nothing is subscribed and the properties keep their defaults.
			UpdateCurrentMeasure();
		}

		void AskForPreviousElement(object arg)
		{
			// With no session or no result, outside on-job mode the command pops the application
			// state instead of navigating; in on-job mode it falls through to the guarded
			// selection below, which does nothing without a result.
			if (olxSessionManager.CurrentSession == null || resultsService.CurrentResult == null)
			{
				if (appStates.AppMode != ApplicationStates.ApplicationMode.Onjob)
				{
					appStates.PopApplicationState();
					return;
				}
			}
			// The display refresh does not happen here; it follows from the result's
			// PropertyChanged after the selection moves.
			if (resultsService.CurrentResult != null && resultsService.CurrentResult.PreviousElement != null)
			{
				// Selects the previous element preserving the current selected link element type.
				resultsService.CurrentResult.SelectPreviousElement();
			}
		}

		void AskForNextElement(object arg)
		{
			// Same guard as the previous-element command.
			if (olxSessionManager.CurrentSession == null || resultsService.CurrentResult == null)
			{
				if (appStates.AppMode != ApplicationStates.ApplicationMode.Onjob)
				{
					appStates.PopApplicationState();
					return;
				}
			}

			if (resultsService.CurrentResult != null && resultsService.CurrentResult.NextElement != null)
			{
				// Selects the next element preserving the current selected link element type.
				resultsService.CurrentResult.SelectNextElement();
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

		/// <summary>
		/// Only a change of SelectedLinkElementCore triggers a refresh; other property names on the
		/// result are ignored.
		/// </summary>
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

		void UpdateResults()
		{
			LinkElement previousElement = null;
			LinkElement nextElement = null;
			// NaN marks a missing neighbour and is turned into an empty string when formatted
			// below.
			Distance previousDistance = (Distance)double.NaN;
			Distance nextDistance = (Distance)double.NaN;

			// The formatter is shared, so the current unit is set before any distance becomes
			// text.
			OtdrFormatter.CurrentFormatter.DistanceUnit = distanceUnitService.CurrentUnit;

			if (resultsService.CurrentResult != null && resultsService.CurrentResult.OlmMeasurement != null)
			{
				LinkElement selectedElement = resultsService.CurrentResult.SelectedLinkElement;

				previousElement = resultsService.CurrentResult.PreviousElement;
				nextElement = resultsService.CurrentResult.NextElement;

				// Left unchanged when there is no measurement, so the last selection stays bound.
				LinkElement = resultsService.CurrentResult.SelectedLinkElementCore;

				// Gaps are position differences, selected minus previous and next minus selected:
				// elements at 800, 1200 and 1500 give 400 and 300.
				if (previousElement != null)
					previousDistance = new Distance(selectedElement.Position - previousElement.Position);

				if (nextElement != null)
					nextDistance = new Distance(nextElement.Position - selectedElement.Position);
			}

			PreviousElementDistance = double.IsNaN(previousDistance.Value) ? string.Empty : previousDistance.ToString("S3", null);
			NextElementDistance = double.IsNaN(nextDistance.Value) ? string.Empty : nextDistance.ToString("S3", null);
			IsPreviousElementAvailable = previousElement != null;
			IsNextElementAvailable = nextElement != null;
		}
	}
}
