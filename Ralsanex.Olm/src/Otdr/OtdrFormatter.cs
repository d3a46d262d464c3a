using System;
using System.Globalization;
using Ralsanex.Kernos;

namespace Ralsanex.Otdr
{
    /// <summary>
    /// Formats OTDR values (distances, wavelengths, dates) in the distance unit and culture chosen by the user.
    /// Given as IFormatProvider to the value types' ToString.
    /// </summary>
    public class OtdrFormatter : IFormatProvider, ICloneable
    {
        private static readonly OtdrFormatter currentFormatter = new OtdrFormatter();

        public OtdrFormatter()
        {
            Distance = new DistanceFormatProvider(this);
        }

        /// <summary>The formatter the application uses.</summary>
        public static OtdrFormatter CurrentFormatter => currentFormatter;

        public Unit DistanceUnit { get; set; } = Unit.Kilometer;

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;

        /// <summary>The provider for distances, in this formatter's unit.</summary>
        public DistanceFormatProvider Distance { get; }

        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(OtdrFormatter))
            {
                return this;
            }
            return Culture.GetFormat(formatType);
        }

        public object Clone()
        {
            return new OtdrFormatter { DistanceUnit = DistanceUnit, Culture = Culture };
        }

        public string FormatDateTime(DateTime dateTime)
        {
            return dateTime.ToString("g", Culture);
        }

        public string FormatWavelength(double wavelength)
        {
            return FormatWavelength(wavelength, true);
        }

        /// <summary>"1310 nm", or "1310" without the unit.</summary>
        public string FormatWavelength(double wavelength, bool withUnit)
        {
            var text = wavelength.ToString("0", Culture);
            return withUnit ? text + " " + Kernos.Convert.ToString(Unit.Nanometer) : text;
        }

        /// <summary>The formatter carried by a provider, else the current one.</summary>
        internal static OtdrFormatter From(IFormatProvider provider)
        {
            if (provider is OtdrFormatter formatter)
            {
                return formatter;
            }
            if (provider is DistanceFormatProvider distance)
            {
                return distance.Formatter;
            }
            return currentFormatter;
        }

        /// <summary>
        /// Format provider for distances: the unit of its formatter.
        /// </summary>
        public class DistanceFormatProvider : IFormatProvider
        {
            internal DistanceFormatProvider(OtdrFormatter formatter)
            {
                Formatter = formatter;
            }

            internal OtdrFormatter Formatter { get; }

            public Unit DistanceUnit => Formatter.DistanceUnit;

            public object GetFormat(Type formatType)
            {
                return Formatter.GetFormat(formatType);
            }
        }
    }
}
