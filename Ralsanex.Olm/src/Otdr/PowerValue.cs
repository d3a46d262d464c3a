using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ralsanex.Kernos;
using Ralsanex.Otdr.Value;

namespace Ralsanex.Otdr.PowerValue
{
    /// <summary>
    /// The PON standard a power reading belongs to.
    /// </summary>
    public enum PonStandard
    {
        None = 0,
        Pon,
        Gpon,
        XgsPon,
        RfVideo
    }

    /// <summary>
    /// An optical power in dBm.
    /// </summary>
    public struct Power : IFormattable
    {
        public Power(double value)
        {
            Value = value;
        }

        /// <summary>dBm.</summary>
        public double Value { get; }

        public override string ToString() => ToString("U2", null);
        public string ToString(string format) => ToString(format, null);

        public string ToString(string format, IFormatProvider provider)
        {
            if (double.IsNaN(Value))
            {
                return "---";
            }
            var digits = format != null && format.Length > 1 && int.TryParse(format.Substring(1), out var d) ? d : 2;
            var text = Value.ToString("F" + digits, provider ?? CultureInfo.CurrentCulture);
            return format != null && format.StartsWith("U", StringComparison.OrdinalIgnoreCase) ? text + " " + Kernos.Convert.ToString(Unit.DecibelMeter) : text;
        }
    }

    /// <summary>
    /// A photodiode current in amperes.
    /// </summary>
    public struct Photocurrent
    {
        public Photocurrent(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }

    /// <summary>
    /// A modulation frequency in hertz.
    /// </summary>
    public struct Frequency
    {
        public Frequency(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }

    /// <summary>
    /// One power meter reading.
    /// </summary>
    public class OpmResult
    {
        public double Wavelength { get; set; }
        public double Power { get; set; }
        public PonStandard PonStandard { get; set; }
    }

    public class OpmResultCollection : List<OpmResult>, ICloneable
    {
        public OpmResultCollection()
        {
        }

        public OpmResultCollection(IEnumerable<OpmResult> results) : base(results)
        {
        }

        public object Clone()
        {
            return new OpmResultCollection(this.Select(r => new OpmResult { Wavelength = r.Wavelength, Power = r.Power, PonStandard = r.PonStandard }));
        }
    }
}

namespace Ralsanex.Otdr.Threshold
{
    using Ralsanex.Kernos.Threshold;

    /// <summary>
    /// The pass/fail thresholds of one OTDR wavelength (a Wavelength of 0 applies to every wavelength).
    /// Losses and reflectances in dB, lengths in meters.
    /// </summary>
    public class BasicThreshold
    {
        public double Wavelength { get; set; }
        public ThresholdValue ConnectorLoss { get; set; } = new ThresholdValue();
        public ThresholdValue SpliceLoss { get; set; } = new ThresholdValue();
        public ThresholdValue Reflectance { get; set; } = new ThresholdValue();
        public ThresholdValue MinimumSpanLoss { get; set; } = new ThresholdValue();
        public ThresholdValue MaximumSpanLoss { get; set; } = new ThresholdValue();
        public ThresholdValue MinimumSpanLength { get; set; } = new ThresholdValue();
        public ThresholdValue MaximumSpanLength { get; set; } = new ThresholdValue();
        public ThresholdValue SpanOrl { get; set; } = new ThresholdValue();
        public ThresholdValue CumulatedLoss { get; set; } = new ThresholdValue();
    }

    /// <summary>
    /// Power limits of one wavelength for the power meter, in dBm.
    /// </summary>
    public class BasicPMThreshold
    {
        public double Wavelength { get; set; }
        public ThresholdValue MinimumPower { get; set; } = new ThresholdValue();
        public ThresholdValue MaximumPower { get; set; } = new ThresholdValue();
    }

    public class BasicPMThresholdCollection : List<BasicPMThreshold>
    {
        /// <summary>The limits of the given wavelength, or null.</summary>
        public BasicPMThreshold FindByWavelength(double wavelength)
        {
            return this.FirstOrDefault(t => Mathematics.DoubleCompare(t.Wavelength, wavelength));
        }
    }

    /// <summary>
    /// The acquisition parameters of the OTDR wavelengths.
    /// </summary>
    public class OtdrParametersCollection
    {
    }
}
