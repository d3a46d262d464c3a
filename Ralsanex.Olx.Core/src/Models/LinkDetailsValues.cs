/*
 * Builds the link summary shown for a measurement: the measurement type, link length with verdict,
 * formatted date and time, and per-wavelength rows for link loss, ORL and cumulated (demarcation
 * section) loss. CreateFrom creates one ThresholdsValidator for the measurement and asks it for a
 * per-wavelength validator for each link result. When link results exist, advisor mode fills the
 * two star ratings, and otherwise the gauge values are set to the raw link result collection. Each
 * row tuple holds wavelength label, formatted value, verdict, an empty string and dB.
 */
using Ralsanex.Olm;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanex.Olx.Core.Models
{
    public class LinkDetailsValues
    {
        public LinkDetailsValues(MeasurementType measurementType, Tuple<string, TestVerdict> linkLength, string dateTime)
        {
            this.MeasurementType = measurementType;
            this.LinkLength = linkLength;
            this.DateTime = dateTime;
            this.LossValues = new List<Tuple<string, string, TestVerdict, string, Kernos.Unit>>();
            this.OrlValues = new List<Tuple<string, string, TestVerdict, string, Kernos.Unit>>();
            this.DemarcationSectionLossValues = new List<Tuple<string, string, TestVerdict, string, Kernos.Unit>>();
            this.PowerValues = new List<Tuple<string, string, TestVerdict, string, Kernos.Unit>>();
        }

        public MeasurementType MeasurementType { get; }

        public Tuple<string, TestVerdict> LinkLength { get; }
        public string DateTime { get; }

        /// <summary>
        /// Both ratings stay null unless the measurement is in advisor mode and has at least one
        /// link result.
        /// </summary>
        public int? LossStarRating { get; private set; }
        public int? OrlStarRating { get; private set; }
        /// <summary>
        /// Set only outside advisor mode and only when link results exist; otherwise null.
        /// </summary>
        public LinkResultCollection GaugeValues{ get; private set; }

        public List<Tuple<string, string, TestVerdict, string, Kernos.Unit>> LossValues { get; }
        public List<Tuple<string, string, TestVerdict, string, Kernos.Unit>> OrlValues { get; }
        public List<Tuple<string, string, TestVerdict, string, Kernos.Unit>> DemarcationSectionLossValues { get; }
        public List<Tuple<string, string, TestVerdict, string, Kernos.Unit>> PowerValues { get; }

        public static LinkDetailsValues CreateFrom(MeasureCore measure)
        {
            // Only the measure and its measurement are checked; with no link results the three row
            // lists come back empty.
            if (measure is null || measure.OlmMeasurement is null)
            {
                return null;
            }

            var thresholdsValidator = ThresholdsValidator.Create(measure.OlmMeasurement);
            // Link length is checked together with its accuracy, and the same pair is formatted
            // with "S5" for display.
            var linkLengthVerdict = thresholdsValidator.ValidateLinkLength(measure.OlmMeasurement.LinkLength, measure.OlmMeasurement.LinkLengthAccuracy).ToTestVerdict();
            var linkLength = new Tuple<string, TestVerdict>(new Distance(measure.OlmMeasurement.LinkLength, measure.OlmMeasurement.LinkLengthAccuracy).ToString("S5"), linkLengthVerdict);
            var dateTime = OtdrFormatter.CurrentFormatter.FormatDateTime(measure.OlmMeasurement.DateTime);

            var linkDetails = new LinkDetailsValues(GetMeasurementType(measure.OlmMeasurement), linkLength, dateTime);

            // The worst-rating lookups are guarded by this count check.
            if (measure.OlmMeasurement.LinkResults.Count > 0)
            {
                if (measure.OlmMeasurement.AdvisorMode)
                {
                    linkDetails.LossStarRating = OlmMeasurement.ConvertAdvisorRatingToPercent(measure.OlmMeasurement.LinkResults.WorstLossAdvisorRating.LossAdvisorRating);
                    linkDetails.OrlStarRating = OlmMeasurement.ConvertAdvisorRatingToPercent(measure.OlmMeasurement.LinkResults.WorstOrlAdvisorRating.OrlAdvisorRating);
                }
                else
                {
                    linkDetails.GaugeValues = measure.OlmMeasurement.LinkResults;
                }
            }

            // Rows are produced in ascending wavelength order, three per link result, all sharing
            // the same wavelength label.
            var olmPEsSortedByWavelengths = from lr in measure.OlmMeasurement.LinkResults orderby lr.Wavelength select lr;
            foreach (LinkResult lr in olmPEsSortedByWavelengths)
            {
                var thresholdValidator = thresholdsValidator.GetValidator(lr.Wavelength);
                var wavelengthStr = new Wavelength(lr.Wavelength).ToString("N");
                // Values are built with their accuracy so that formatting and validation can take
                // it into account.
                var linkLoss = new Loss(lr.Loss, lr.LossAccuracy);
                var linkOrl = new Orl(lr.Orl, lr.OrlAccuracy);
                var cumulatedLoss = new Loss(lr.CumulatedLoss, lr.CumulatedLossAccuracy);
                linkDetails.LossValues.Add(new Tuple<string, string, TestVerdict, string, Kernos.Unit>(
                                                wavelengthStr,
                                                linkLoss.ToString("G1"),
                                                thresholdValidator.ValidateLinkLoss(linkLoss).ToTestVerdict(),
                                                string.Empty,
                                                Kernos.Unit.dB));
                linkDetails.OrlValues.Add(new Tuple<string, string, TestVerdict, string, Kernos.Unit>(
                                                wavelengthStr,
                                                linkOrl.ToString(),
                                                thresholdValidator.ValidateLinkOrl(linkOrl).ToTestVerdict(),
                                                string.Empty,
                                                Kernos.Unit.dB));
                linkDetails.DemarcationSectionLossValues.Add(new Tuple<string, string, TestVerdict, string, Kernos.Unit>(
                                                wavelengthStr,
                                                cumulatedLoss.ToString("G1"),
                                                thresholdValidator.ValidateCumulatedLoss(cumulatedLoss).ToTestVerdict(),
                                                string.Empty,
                                                Kernos.Unit.dB));

            }

            return linkDetails;
        }

        /// <summary>
        /// Checks the type names in a fixed order and falls back to LinkMapper for any measurement
        /// that matches none of them. Note that "Fault Finder" maps to FaultMapper.
        /// </summary>
        private static MeasurementType GetMeasurementType(OlmMeasurement olmMeasurement)
        {
            if (olmMeasurement.IsMeasurementType("Fiber Ranger"))
            {
                return MeasurementType.FiberRanger;
            }
            if (olmMeasurement.IsMeasurementType("Fault Finder"))
            {
                return MeasurementType.FaultMapper;
            }
            if (olmMeasurement.IsMeasurementType("Link Mapper"))
            {
                return MeasurementType.LinkMapper;
            }
            return MeasurementType.LinkMapper;
        }

    }
}
