using System.Collections.Generic;
using System.Linq;
using Ralsanex.Kernos;
using Ralsanex.Kernos.Threshold;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Threshold;
using Ralsanex.Otdr.Value;

namespace Ralsanex.Olm
{
    /// <summary>
    /// Judges the values of a measurement against its thresholds. Create gives the validator of the whole
    /// measurement; GetValidator gives the one of a wavelength, which judges losses, reflectances and link results.
    /// A threshold that is missing or not applicable leaves the value unchecked (MeasureState.None).
    /// </summary>
    public class ThresholdsValidator
    {
        private readonly OlmMeasurement measurement;
        private readonly double? wavelength;

        private ThresholdsValidator(OlmMeasurement measurement, double? wavelength)
        {
            this.measurement = measurement;
            this.wavelength = wavelength;
        }

        /// <summary>The formatter used to show the values judged.</summary>
        public OtdrFormatter OtdrFormatter { get; set; } = OtdrFormatter.CurrentFormatter;

        public static ThresholdsValidator Create(OlmMeasurement measurement)
        {
            return new ThresholdsValidator(measurement, null);
        }

        public ThresholdsValidator GetValidator(double wavelength)
        {
            return new ThresholdsValidator(measurement, wavelength);
        }

        /// <summary>
        /// The thresholds of this validator's wavelength: those given for it, else those for every wavelength
        /// (Wavelength 0); without a wavelength, the first ones.
        /// </summary>
        private BasicThreshold Threshold
        {
            get
            {
                var list = measurement?.Thresholds?.Otdr;
                if (list == null || list.Count == 0)
                {
                    return null;
                }
                if (wavelength == null)
                {
                    return list[0];
                }
                return list.FirstOrDefault(t => Mathematics.DoubleCompare(t.Wavelength, wavelength.Value))
                    ?? list.FirstOrDefault(t => t.Wavelength == 0);
            }
        }

        private static bool Applies(ThresholdValue threshold)
        {
            return threshold != null && threshold.Applicable;
        }

        /// <summary>Fails above the threshold.</summary>
        private static MeasureState Maximum(ThresholdValue threshold, double value)
        {
            if (!Applies(threshold) || double.IsNaN(value))
            {
                return MeasureState.None;
            }
            return value > threshold.Fail ? MeasureState.UncheckedFailGt : MeasureState.Pass;
        }

        /// <summary>Fails below the threshold.</summary>
        private static MeasureState Minimum(ThresholdValue threshold, double value)
        {
            if (!Applies(threshold) || double.IsNaN(value))
            {
                return MeasureState.None;
            }
            return value < threshold.Fail ? MeasureState.UncheckedFailLt : MeasureState.Pass;
        }

        /// <summary>Between a minimum and a maximum.</summary>
        private static MeasureState Range(ThresholdValue minimum, ThresholdValue maximum, double value)
        {
            return Worst(new[] { Minimum(minimum, value), Maximum(maximum, value) });
        }

        /// <summary>The first failing state, else Pass (marginal if any was), else None.</summary>
        private static MeasureState Worst(IEnumerable<MeasureState> states)
        {
            var result = MeasureState.None;
            foreach (var state in states)
            {
                if ((state & MeasureState.Fail) == MeasureState.Fail)
                {
                    return state;
                }
                if (state == MeasureState.PassWithMarginal || (state == MeasureState.Pass && result == MeasureState.None))
                {
                    result = state;
                }
            }
            return result;
        }

        private ThresholdValue LossThresholdOf(LinkElementType type)
        {
            var threshold = Threshold;
            if (threshold == null)
            {
                return null;
            }
            switch (type)
            {
                case LinkElementType.Connector:
                    return threshold.ConnectorLoss;
                case LinkElementType.Splice:
                case LinkElementType.AttenuatingSplice:
                case LinkElementType.Macrobend:
                    return threshold.SpliceLoss;
                default:
                    return null;
            }
        }

        private MeasureState Reflectance(double reflectance, bool estimated)
        {
            var state = Maximum(Threshold?.Reflectance, reflectance);
            // An estimated reflectance that passes is only a marginal pass.
            return estimated && state == MeasureState.Pass ? MeasureState.PassWithMarginal : state;
        }

        /// <summary>The loss of an element (connector or splice thresholds by its type).</summary>
        public MeasureState ValidateLoss(LinkElement linkElement, double loss)
        {
            return Maximum(LossThresholdOf(linkElement.Type), loss);
        }

        /// <summary>The loss of a sub element of a group (by the sub element's type).</summary>
        public MeasureState ValidateLoss(LinkElement linkElement, SubLinkElement subLinkElement, double loss)
        {
            return Maximum(LossThresholdOf(subLinkElement.Type), loss);
        }

        public MeasureState ValidateReflectance(LinkElement linkElement, double reflectance, bool estimated)
        {
            return Reflectance(reflectance, estimated);
        }

        public MeasureState ValidateReflectance(LinkElement linkElement, SubLinkElement subLinkElement, double reflectance, bool estimated)
        {
            return Reflectance(reflectance, estimated);
        }

        /// <summary>
        /// An element over all its wavelengths, and its visible sub elements: the first failure, else a pass.
        /// </summary>
        public MeasureState ValidateLinkElement(LinkElement linkElement)
        {
            var states = new List<MeasureState>();
            foreach (var pe in linkElement.PhysicalEvents.Where(e => e.PhysicalEvent != null))
            {
                var validator = GetValidator(pe.Wavelength);
                states.Add(validator.ValidateLoss(linkElement, pe.PhysicalEvent.Loss));
                states.Add(validator.ValidateReflectance(linkElement, pe.PhysicalEvent.Reflectance, (pe.PhysicalEvent.Status & OtdrStatus.EstimationUsed) == OtdrStatus.EstimationUsed));
            }
            foreach (var subLinkElement in linkElement.SubLinkElements.Where(s => !s.Hidden))
            {
                states.Add(ValidateSubLinkElement(linkElement, subLinkElement));
            }
            return Worst(states);
        }

        public MeasureState ValidateSubLinkElement(LinkElement linkElement, SubLinkElement subLinkElement)
        {
            var states = new List<MeasureState>();
            foreach (var pe in subLinkElement.PhysicalEvents.Where(e => e.PhysicalEvent != null))
            {
                var validator = GetValidator(pe.Wavelength);
                states.Add(validator.ValidateLoss(linkElement, subLinkElement, pe.PhysicalEvent.Loss));
                states.Add(validator.ValidateReflectance(linkElement, subLinkElement, pe.PhysicalEvent.Reflectance, (pe.PhysicalEvent.Status & OtdrStatus.EstimationUsed) == OtdrStatus.EstimationUsed));
            }
            return Worst(states);
        }

        /// <summary>The link length (m) between the minimum and maximum span lengths.</summary>
        public MeasureState ValidateLinkLength(double linkLength, ValueAccuracy accuracy)
        {
            var threshold = Threshold;
            return threshold == null ? MeasureState.None : Range(threshold.MinimumSpanLength, threshold.MaximumSpanLength, linkLength);
        }

        public static MeasureState ValidateLinkLength(OlmMeasurement measurement)
        {
            if (measurement == null)
            {
                return MeasureState.None;
            }
            return Create(measurement).ValidateLinkLength(measurement.LinkLength, measurement.LinkLengthAccuracy);
        }

        /// <summary>The link loss between the minimum and maximum span losses.</summary>
        public MeasureState ValidateLinkLoss(Loss loss)
        {
            var threshold = Threshold;
            return threshold == null ? MeasureState.None : Range(threshold.MinimumSpanLoss, threshold.MaximumSpanLoss, loss.Value);
        }

        /// <summary>The link ORL: fails below the span ORL (more light sent back).</summary>
        public MeasureState ValidateLinkOrl(Orl orl)
        {
            return Minimum(Threshold?.SpanOrl, orl.Value);
        }

        public MeasureState ValidateCumulatedLoss(Loss loss)
        {
            return Maximum(Threshold?.CumulatedLoss, loss.Value);
        }
    }
}
