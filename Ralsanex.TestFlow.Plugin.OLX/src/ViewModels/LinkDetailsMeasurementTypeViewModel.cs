/*
 * Shows the link summary of the current result: test timestamp, measurement mode, link length with
 * its unit, the length verdict and whether advisory mode applies. UpdateLinkDetails runs at
 * construction and again on every OnCurrentMeasureUpdated message from the hub, each time reading
 * the result service's current result. With no current result nothing changes, so the properties
 * keep the values of the last result shown.
 */
using Easy.MessageHub;
using Ralsanex.Olm;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
	public class LinkDetailsMeasurementTypeViewModel : BaseViewModel
	{
		private readonly IOffJobResultService resultService;
		private readonly IDistanceUnitService distanceUnitService;

		public MeasurementType MeasurementType { get { return Get<MeasurementType>(); } private set { Set(value); } }
		public string LengthValue { get { return Get<string>(); } private set { Set(value); } }
		public string LengthUnit { get { return Get<string>(); } private set { Set(value); } }
		public TestVerdict LengthTestVerdict { get { return Get<TestVerdict>(); } private set { Set(value); } }

		public AdvisorModeWithVerdict LengthTestVerdictWithMode { get { return Get<AdvisorModeWithVerdict>(); } private set { Set(value); } }

		public System.DateTime TestRecordTimestamp
		{ get { return Get<System.DateTime>(); } private set { Set(value); } }

		private const string fiberRangerText = "Fiber Ranger";

		private const string faultFinderText = "Fault Finder";

		public LinkDetailsMeasurementTypeViewModel(IOffJobResultService resultService, IMessageHub messageHub, IDistanceUnitService distanceUnitService) : base(messageHub)
		{
			this.resultService = resultService;
			this.distanceUnitService = distanceUnitService;

			UpdateLinkDetails();

			Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);
		}

		void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
		{
			UpdateLinkDetails();
		}

		void UpdateLinkDetails()
		{
			MeasureCore measurement = resultService.CurrentResult;
			AdvisoryModeExtensions advisoryMode = new AdvisoryModeExtensions();

			if (measurement != null)
			{
				// NaN stands for no length and stays NaN when the result has no OLM measurement.
				Distance linkLength = (Distance)double.NaN;

				OtdrFormatter.CurrentFormatter.DistanceUnit = distanceUnitService.CurrentUnit;

				// Timestamp and mode are only refreshed when an OLM measurement exists; otherwise
				// the verdict is reset to None and those two keep their earlier values.
				if (measurement.OlmMeasurement != null)
				{
					TestRecordTimestamp = measurement.TestRecord.Timestamp;
					MeasurementType = measurement.TestRecord.Mode;

					// The length is built together with its accuracy from the measurement.
					linkLength = new Distance(measurement.OlmMeasurement.LinkLength, measurement.OlmMeasurement.LinkLengthAccuracy);

					LengthTestVerdict = ThresholdsValidator.ValidateLinkLength(measurement.OlmMeasurement).ToTestVerdict();
				}
				else
				{
					LengthTestVerdict = TestVerdict.None;
				}

				// The format call also returns the unit it picked; the unit text is blanked when
				// the length is NaN so no unit shows next to a missing value.
				LengthValue = linkLength.ToString("W5", null, out var LengthUnit);
				
				this.LengthUnit = double.IsNaN(linkLength.Value) ? string.Empty : LengthUnit.ToString();

				// Read from the test record whether or not a measurement exists, then paired with
				// the length verdict for the view.
				bool isAdvisoryMode = advisoryMode.IsSupportAdvisoryMode(measurement.TestRecord);

				LengthTestVerdictWithMode = new AdvisorModeWithVerdict() { IsAdvisorMode = isAdvisoryMode, Verdict = LengthTestVerdict };
			}
		}
	}
}
