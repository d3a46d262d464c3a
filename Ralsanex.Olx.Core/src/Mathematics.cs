using System;

namespace Ralsanex.Olx.Core
{
    /// <summary>
    /// Mathematical operation helper class.
    /// </summary>
    public class Mathematics
    {
        /// <summary>
        /// Name space wrapper to keep backward compatibility.
        /// Verify if 2 floating point values are equal by comparing the First 3 decimal by default.
        /// </summary>
        /// <param name="value1">First value</param>
        /// <param name="value2">Second Value.</param>
        /// <returns>True if equal, false otherwise.</returns>
        public static bool DoubleCompare(double value1, double value2)
        {
            // Delegates to the Otdr implementation; results and tolerance come from there.
            return Ralsanex.Otdr.Mathematics.DoubleCompare(value1, value2);
        }

        /// <summary>
        /// Name space wrapper to keep backward compatibility.
        /// Verify if 2 floating point values are equal by comparing the First 3 decimal by default.
        /// </summary>
        /// <param name="value1">First value</param>
        /// <param name="value2">Second Value.</param>
        /// <param name="numberOfDecimals">NumberOfDecimal digit for which to check for equality.</param>
        /// <returns>True if equal, false otherwise.</returns>
        public static bool DoubleCompare(double value1, double value2, int numberOfDecimals)
        {
            return Ralsanex.Otdr.Mathematics.DoubleCompare(value1, value2, numberOfDecimals);
        }

        /// <summary>
        /// Name space wrapper to keep backward compatibility.
        /// Verifies if a floating point value1 is greater, equal or less than value2
        /// </summary>
        /// <param name="value1">First value</param>
        /// <param name="value2">Second Value.</param>
        /// <returns>-1 if not equal, 0 if equal with the first 3 decimals.</returns>
        public static int DoubleCompareThreeWay(double value1, double value2)
        {
            return Ralsanex.Otdr.Mathematics.DoubleCompareThreeWay(value1, value2);
        }

        /// <summary>
        /// Name space wrapper to keep backward compatibility.
        /// Verifies if a floating point value1 is greater, equal or less than value2, using the numberOfDecimal specified qs the point for comparaison.
        /// </summary>
        /// <param name="value1">First value</param>
        /// <param name="value2">Second Value.</param>
        /// <param name="numberOfDecimals">NumberOfDecimal digit for which to check for equality.</param>
        /// <returns>-1 if not equal, 0 if equal with the number of decimal
        /// specified.</returns>
        public static int DoubleCompareThreeWay(double value1, double value2, int numberOfDecimals)
        {
            return Ralsanex.Otdr.Mathematics.DoubleCompareThreeWay(value1, value2, numberOfDecimals);
        }

        /// <summary>
        /// Verifies if a floating point value1 is included in a range min/max
        /// comparison is exclusive.
        /// </summary>
        /// <param name="value1">First value</param>
        /// <param name="min">Minimum range value</param>
        /// <param name="max">Maximum value</param>
        /// <returns>True if include, false otherwise</returns>
        public static bool DoubleIncludeBetween(double value1, double min, double max)
        {
            // The range check itself, including whether the bounds count, is decided by the Otdr
            // implementation.
            return Ralsanex.Otdr.Mathematics.DoubleIncludeBetween(value1, min, max);
        }

        /// <summary>
        /// Round value depending on round type. 
        /// Algo. works for double or float
        /// </summary>
        /// <param name="value">Value to be rounded</param>
        /// <param name="numberOfDecimals">Number of decimals to keep</param>
        /// <param name="roundType">Value MINIMUM or MAXIMUM or STANDARD</param>
        /// <returns>The rounded value</returns>
        public static double RoundValue(double value, int numberOfDecimals, RoundType roundType)
        {

            // Local RoundType values are mapped by name because this enum is separate from the
            // Otdr one. Standard, and any value not listed, fall back to StandardRound.
            Ralsanex.Otdr.Mathematics.RoundType r = Otdr.Mathematics.RoundType.StandardRound;
            switch (roundType)
            {
                case RoundType.MaximumValue:
                    r = Otdr.Mathematics.RoundType.MaximumValue;
                    break;
                case RoundType.MinimumValue:
                    r = Otdr.Mathematics.RoundType.MinimumValue;
                    break;
            }

            return Ralsanex.Otdr.Mathematics.RoundValue(value, numberOfDecimals, r);
        }

        /// <summary>
        /// Name space wrapper to keep backward compatibility.
        /// Round value using the RoundType.STANDARD
        /// </summary>
        /// <param name="value">Value to be rounded</param>
        /// <param name="numberOfDecimals">Number of decimals to keep</param>
        /// <returns>The rounded value</returns>
        public static double RoundValue(double value, int numberOfDecimals)
        {
            return Ralsanex.Otdr.Mathematics.RoundValue(value, numberOfDecimals);
        }

        /// <summary>
        /// Enum of rounding type.
        /// </summary>
        public enum RoundType
        {
            /// <summary>
            /// Standard rounding value.
            /// </summary>
            Standard = 0,

            /// <summary>
            /// Minimum rounding value.
            /// </summary>
            MinimumValue = 1,

            /// <summary>
            /// Maximum rounding value.
            /// </summary>
            MaximumValue = 2
        }

        /// <summary>
        /// Name space wrapper to keep backward compatibility.
        /// Try to parse a string using exponent '|', dot '.' and comma ',' as 
        /// floating point decimal seperator.
        /// </summary>
        /// <param name="inputValue">Value to be parse.</param>
        /// <param name="dFormatedValue">Parsed value.</param>
        /// <returns>True if parsing successfull.</returns>
        public static bool TryParse(string inputValue, out double dFormatedValue)
        {
            // Separator handling is that of the Otdr implementation.
            return Otdr.Mathematics.TryParse(inputValue, out dFormatedValue);
        }

        /// <summary>
        /// Verifies if a value exist in an array.
        /// </summary>
        /// <param name="array">Array to check for value.</param>
        /// <param name="value">The double value to check for.</param>
        /// <returns>True if the arry contains the value.</returns>
        public static bool ContainsDouble(double[] array, double value)
        {
            // Matching uses the Otdr rule, so values can match without being bit for bit equal.
            return Otdr.Mathematics.ContainsDouble(array, value);
        }
    }
}
