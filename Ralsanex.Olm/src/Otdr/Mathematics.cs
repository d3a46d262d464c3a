using System;
using System.Globalization;

namespace Ralsanex.Otdr
{
    /// <summary>
    /// Floating point helpers: comparison to a number of decimals, rounding and parsing.
    /// </summary>
    public static class Mathematics
    {
        public const int DefaultNumberOfDecimals = 3;

        public enum RoundType
        {
            StandardRound = 0,
            MinimumValue = 1,
            MaximumValue = 2
        }

        /// <summary>True when both values are equal to the first 3 decimals.</summary>
        public static bool DoubleCompare(double value1, double value2)
        {
            return DoubleCompare(value1, value2, DefaultNumberOfDecimals);
        }

        /// <summary>True when both values are equal to <paramref name="numberOfDecimals"/> decimals (NaN equals NaN).</summary>
        public static bool DoubleCompare(double value1, double value2, int numberOfDecimals)
        {
            return DoubleCompareThreeWay(value1, value2, numberOfDecimals) == 0;
        }

        public static int DoubleCompareThreeWay(double value1, double value2)
        {
            return DoubleCompareThreeWay(value1, value2, DefaultNumberOfDecimals);
        }

        /// <summary>-1, 0 or 1 as value1 is less than, equal to (to the given decimals) or greater than value2.</summary>
        public static int DoubleCompareThreeWay(double value1, double value2, int numberOfDecimals)
        {
            if (double.IsNaN(value1) || double.IsNaN(value2))
            {
                return double.IsNaN(value1) && double.IsNaN(value2) ? 0 : (double.IsNaN(value1) ? -1 : 1);
            }
            var tolerance = 0.5 * Math.Pow(10, -numberOfDecimals);
            var difference = value1 - value2;
            if (Math.Abs(difference) < tolerance)
            {
                return 0;
            }
            return difference < 0 ? -1 : 1;
        }

        /// <summary>True when value1 lies strictly between min and max (exclusive comparison).</summary>
        public static bool DoubleIncludeBetween(double value1, double min, double max)
        {
            return DoubleCompareThreeWay(value1, min) > 0 && DoubleCompareThreeWay(value1, max) < 0;
        }

        public static double RoundValue(double value, int numberOfDecimals)
        {
            return RoundValue(value, numberOfDecimals, RoundType.StandardRound);
        }

        /// <summary>Rounds to the nearest (StandardRound), down (MinimumValue) or up (MaximumValue).</summary>
        public static double RoundValue(double value, int numberOfDecimals, RoundType roundType)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value;
            }
            var factor = Math.Pow(10, numberOfDecimals);
            switch (roundType)
            {
                case RoundType.MinimumValue:
                    return Math.Floor(value * factor) / factor;
                case RoundType.MaximumValue:
                    return Math.Ceiling(value * factor) / factor;
                default:
                    return Math.Round(value * factor, MidpointRounding.AwayFromZero) / factor;
            }
        }

        /// <summary>Parses a number written with '.' or ',' as decimal separator and '|' or 'e' as exponent.</summary>
        public static bool TryParse(string inputValue, out double dFormatedValue)
        {
            dFormatedValue = double.NaN;
            if (string.IsNullOrWhiteSpace(inputValue))
            {
                return false;
            }
            var text = inputValue.Trim().Replace(',', '.').Replace('|', 'E');
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out dFormatedValue);
        }

        /// <summary>True when the array holds a value equal (to 3 decimals) to <paramref name="value"/>.</summary>
        public static bool ContainsDouble(double[] array, double value)
        {
            if (array == null)
            {
                return false;
            }
            foreach (var item in array)
            {
                if (DoubleCompare(item, value))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Status flags of a measured event value.
    /// </summary>
    [Flags]
    public enum OtdrStatus
    {
        None = 0,
        /// <summary>The value is estimated, not measured.</summary>
        EstimationUsed = 1,
        /// <summary>The receiver was saturated by the event.</summary>
        Saturated = 2,
        /// <summary>No reflectance could be measured.</summary>
        MissingReflectance = 4,
        /// <summary>The reflectance is above the reflectance threshold.</summary>
        IsAboveThresholdReflectance = 8,
        /// <summary>The reflectance was measured with the two-point method.</summary>
        IntrinsicTwoPointReflectance = 16
    }
}
