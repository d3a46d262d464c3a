/*
 * Exposes the link length, its unit and verdict, the measurement mode and the record timestamp of
 * the current off-job result. These are filled in the constructor and again each time an
 * OnCurrentMeasureUpdated message arrives on the message hub, reading whatever result the service
 * holds at that moment. When there is no current result, nothing is changed.
 */
using System;
using Easy.MessageHub;
using Ralsanex.Kernos;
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

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class LinkDetailsMeasurementTypeViewModel : BaseViewModel
    {
        private readonly IOffJobResultService resultService;
        private readonly IDistanceUnitService distanceUnitService;
        private const string fiberRangerText = "Fiber Ranger";
        private const string faultFinderText = "Fault Finder";
        
        public MeasurementType MeasurementType { get => Get<MeasurementType>(); private set => Set(value); }
        public string LengthValue { get => Get<string>(); private set => Set(value); }
        public string LengthUnit { get => Get<string>(); private set => Set(value); }
        public TestVerdict LengthTestVerdict { get => Get<TestVerdict>(); private set => Set(value); }
        public AdvisorModeWithVerdict LengthTestVerdictWithMode { get => Get<AdvisorModeWithVerdict>(); private set => Set(value); }
        public DateTime TestRecordTimestamp { get => Get<DateTime>(); private set => Set(value); }

        public LinkDetailsMeasurementTypeViewModel(IOffJobResultService resultService,
                                                   IMessageHub messageHub,
                                                   IDistanceUnitService distanceUnitService) : base(messageHub)
        {
            this.resultService = resultService;
            this.distanceUnitService = distanceUnitService;
            UpdateLinkDetails();
            // Each later message rereads resultService.CurrentResult, so this view model keeps no
            // reference to an earlier result.
            Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);
        }

        void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            UpdateLinkDetails();
        }

        void UpdateLinkDetails()
        {
            MeasureCore measurement = resultService.CurrentResult;
            AdvisoryModeExtensions advisoryModeExtension = new AdvisoryModeExtensions();
            if (measurement != null)
            {
                // Stays NaN when the result has no OLM measurement, which makes LengthUnit an
                // empty string below.
                Distance distance = (Distance)double.NaN;

                OtdrFormatter.CurrentFormatter.DistanceUnit = distanceUnitService.CurrentUnit;

                if (measurement.OlmMeasurement != null)
                {
                    TestRecordTimestamp = measurement.TestRecord.Timestamp;
                    MeasurementType = measurement.TestRecord.Mode;
                    // The length accuracy is passed into the Distance along with the length
                    // itself.
                    distance = new Distance(measurement.OlmMeasurement.LinkLength, measurement.OlmMeasurement.LinkLengthAccuracy);
                    // The link-length check uses the thresholds carried by the OLM measurement,
                    // and its result is converted to a test verdict.
                    LengthTestVerdict = ThresholdsValidator.ValidateLinkLength(measurement.OlmMeasurement).ToTestVerdict();
                }
                else
                {
                    LengthTestVerdict = TestVerdict.Unavailable;
                }

                Unit unit;
                // "W5" returns the scaled unit through the out parameter; for a NaN distance that
                // unit is discarded and LengthUnit is left empty.
                LengthValue = distance.ToString("W5", null, out unit);
                LengthUnit = double.IsNaN((double)distance) ? string.Empty : unit.ToString();

                // The advisory flag comes from the test record and is packed with the length
                // verdict into one bound value.
                bool isAdvisoryMode = advisoryModeExtension.IsSupportAdvisoryMode(measurement.TestRecord);
                LengthTestVerdictWithMode = new AdvisorModeWithVerdict() { IsAdvisorMode = isAdvisoryMode, Verdict = LengthTestVerdict };
            }
        }
    }
}
