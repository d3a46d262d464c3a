using System;
using System.Globalization;
using Ralsanex.Kernos;

namespace Ralsanex.Otdr.Value
{
    /// <summary>
    /// How far a measured value can be trusted: flags telling that the true value lies beyond the shown one.
    /// </summary>
    [Flags]
    public enum ValueAccuracy
    {
        None = 0,
        /// <summary>The true value is below the shown one ("&lt;").</summary>
        SubMin = 1,
        /// <summary>The true value is above the shown one ("&gt;").</summary>
        OverMax = 2,
        MinGreaterThanMax = 4,
        AccuracyLowerThanNegative = 8
    }

    /// <summary>
    /// Shared formatting of the value types. A format is a letter and an optional number of digits:
    /// G (number, n decimals), N (number, n decimals), U (number and unit, n decimals),
    /// S (number and unit, n significant digits), W (number only, n significant digits).
    /// </summary>
    internal static class ValueFormat
    {
        public const string NoValue = "---";

        public static void Parse(string format, int defaultDigits, out char letter, out int digits)
        {
            letter = 'G';
            digits = defaultDigits;
            if (string.IsNullOrEmpty(format))
            {
                return;
            }
            letter = char.ToUpperInvariant(format[0]);
            if (format.Length > 1 && int.TryParse(format.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out var d))
            {
                digits = d;
            }
        }

        public static CultureInfo Culture(IFormatProvider provider)
        {
            return provider as CultureInfo ?? OtdrFormatter.From(provider).Culture ?? CultureInfo.CurrentCulture;
        }

        public static string Prefix(ValueAccuracy accuracy)
        {
            if ((accuracy & ValueAccuracy.SubMin) == ValueAccuracy.SubMin)
            {
                return "<";
            }
            if ((accuracy & ValueAccuracy.OverMax) == ValueAccuracy.OverMax)
            {
                return ">";
            }
            return string.Empty;
        }

        /// <summary>A number in a unit (G/N/U: decimals).</summary>
        public static string Format(double value, ValueAccuracy accuracy, Unit unit, string format, IFormatProvider provider, int defaultDigits)
        {
            if (double.IsNaN(value))
            {
                return NoValue;
            }
            Parse(format, defaultDigits, out var letter, out var digits);
            var text = Prefix(accuracy) + value.ToString("F" + digits, Culture(provider));
            return letter == 'U' || letter == 'S' ? text + " " + Kernos.Convert.ToString(unit) : text;
        }

        /// <summary>Decimals that give <paramref name="significant"/> significant digits for this value.</summary>
        public static int DecimalsFor(double value, int significant)
        {
            var abs = Math.Abs(value);
            var integerDigits = abs < 1 ? 1 : (int)Math.Floor(Math.Log10(abs)) + 1;
            return Math.Max(0, significant - integerDigits);
        }
    }

    /// <summary>
    /// A distance in meters.
    /// </summary>
    public struct Distance : IFormattable, IEquatable<Distance>, IComparable<Distance>
    {
        public Distance(double value) : this(value, ValueAccuracy.None)
        {
        }

        public Distance(double value, ValueAccuracy accuracy)
        {
            Value = value;
            Accuracy = accuracy;
        }

        /// <summary>Meters.</summary>
        public double Value { get; }

        public ValueAccuracy Accuracy { get; }

        public static implicit operator Distance(double value) => new Distance(value);
        public static explicit operator double(Distance distance) => distance.Value;

        public static bool operator ==(Distance a, Distance b) => a.Equals(b);
        public static bool operator !=(Distance a, Distance b) => !a.Equals(b);
        public static bool operator <(Distance a, Distance b) => a.Value < b.Value;
        public static bool operator >(Distance a, Distance b) => a.Value > b.Value;
        public static bool operator <=(Distance a, Distance b) => a.Value <= b.Value;
        public static bool operator >=(Distance a, Distance b) => a.Value >= b.Value;

        public bool Equals(Distance other) => Value.Equals(other.Value) && Accuracy == other.Accuracy;
        public override bool Equals(object obj) => obj is Distance other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(Distance other) => Value.CompareTo(other.Value);

        public override string ToString() => ToString("S5", null);

        public string ToString(string format) => ToString(format, null);

        public string ToString(string format, IFormatProvider provider) => ToString(format, provider, out _);

        /// <summary>
        /// The distance in the formatter's distance unit (the provider's, else the current one), returning that unit.
        /// S and U append the unit; W and N give the number only. S and W count significant digits, the others decimals.
        /// </summary>
        public string ToString(string formatCode, IFormatProvider provider, out Unit unit)
        {
            unit = OtdrFormatter.From(provider).DistanceUnit;
            if (unit == Unit.None)
            {
                unit = Unit.Meter;
            }
            if (double.IsNaN(Value))
            {
                return ValueFormat.NoValue;
            }
            ValueFormat.Parse(formatCode, 5, out var letter, out var digits);
            var scaled = Value / Kernos.Convert.MetersPer(unit);
            var decimals = letter == 'S' || letter == 'W' ? ValueFormat.DecimalsFor(scaled, digits) : digits;
            var text = ValueFormat.Prefix(Accuracy) + scaled.ToString("F" + decimals, ValueFormat.Culture(provider));
            return letter == 'S' || letter == 'U' ? text + " " + Kernos.Convert.ToString(unit) : text;
        }
    }

    /// <summary>
    /// A wavelength in nanometers.
    /// </summary>
    public struct Wavelength : IFormattable, IEquatable<Wavelength>
    {
        public Wavelength(double value)
        {
            Value = value;
        }

        /// <summary>Nanometers.</summary>
        public double Value { get; }

        public static implicit operator Wavelength(double value) => new Wavelength(value);
        public static explicit operator double(Wavelength wavelength) => wavelength.Value;

        public bool Equals(Wavelength other) => Mathematics.DoubleCompare(Value, other.Value);
        public override bool Equals(object obj) => obj is Wavelength other && Equals(other);
        public override int GetHashCode() => Math.Round(Value).GetHashCode();

        public override string ToString() => ToString("U", null);

        public string ToString(string format) => ToString(format, null);

        /// <summary>N: "1310"; U: "1310 nm".</summary>
        public string ToString(string format, IFormatProvider provider)
        {
            return ValueFormat.Format(Value, ValueAccuracy.None, Unit.Nanometer, format, provider, 0);
        }
    }

    /// <summary>
    /// A loss in dB.
    /// </summary>
    public struct Loss : IFormattable
    {
        public Loss(double value) : this(value, ValueAccuracy.None, OtdrStatus.None)
        {
        }

        public Loss(double value, OtdrStatus status) : this(value, ValueAccuracy.None, status)
        {
        }

        public Loss(double value, ValueAccuracy accuracy) : this(value, accuracy, OtdrStatus.None)
        {
        }

        private Loss(double value, ValueAccuracy accuracy, OtdrStatus status)
        {
            Value = value;
            Accuracy = accuracy;
            Status = status;
        }

        public double Value { get; }
        public ValueAccuracy Accuracy { get; }
        public OtdrStatus Status { get; }

        public static implicit operator Loss(double value) => new Loss(value);
        public static explicit operator double(Loss loss) => loss.Value;

        public override string ToString() => ToString("U2", null);
        public string ToString(string format) => ToString(format, null);

        /// <summary>G/N: the number; U: with " dB". An estimated value is marked with "~".</summary>
        public string ToString(string format, IFormatProvider provider)
        {
            var text = ValueFormat.Format(Value, Accuracy, Unit.dB, format, provider, 2);
            return (Status & OtdrStatus.EstimationUsed) == OtdrStatus.EstimationUsed && !double.IsNaN(Value) ? "~" + text : text;
        }
    }

    /// <summary>
    /// A reflectance in dB.
    /// </summary>
    public struct Reflectance : IFormattable
    {
        public Reflectance(double value) : this(value, OtdrStatus.None)
        {
        }

        public Reflectance(double value, OtdrStatus status)
        {
            Value = value;
            Status = status;
        }

        public double Value { get; }
        public OtdrStatus Status { get; }

        public static implicit operator Reflectance(double value) => new Reflectance(value);
        public static explicit operator double(Reflectance reflectance) => reflectance.Value;

        public override string ToString() => ToString("U1", null);
        public string ToString(string format) => ToString(format, null);

        /// <summary>G/N: the number; U: with " dB". A saturated value is a lower bound (">"); an estimated one is marked "~".</summary>
        public string ToString(string format, IFormatProvider provider)
        {
            var accuracy = (Status & OtdrStatus.Saturated) == OtdrStatus.Saturated ? ValueAccuracy.OverMax : ValueAccuracy.None;
            var text = ValueFormat.Format(Value, accuracy, Unit.dB, format, provider, 1);
            return (Status & OtdrStatus.EstimationUsed) == OtdrStatus.EstimationUsed && !double.IsNaN(Value) ? "~" + text : text;
        }
    }

    /// <summary>
    /// An optical return loss in dB.
    /// </summary>
    public struct Orl : IFormattable
    {
        public Orl(double value) : this(value, ValueAccuracy.None)
        {
        }

        public Orl(double value, ValueAccuracy accuracy)
        {
            Value = value;
            Accuracy = accuracy;
        }

        public double Value { get; }
        public ValueAccuracy Accuracy { get; }

        public static implicit operator Orl(double value) => new Orl(value);
        public static explicit operator double(Orl orl) => orl.Value;

        public override string ToString() => ToString("U1", null);
        public string ToString(string format) => ToString(format, null);

        public string ToString(string format, IFormatProvider provider)
        {
            return ValueFormat.Format(Value, Accuracy, Unit.dB, format, provider, 1);
        }
    }
}
