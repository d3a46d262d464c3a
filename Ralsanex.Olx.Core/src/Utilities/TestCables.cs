using System;
using Ralsanex.Otdr.Value;

namespace Ralsanex.Olx.Core.Utilities
{
    /// <summary>
    /// Builds the short label for the launch (L) and receive (R) test cables shown with a
    /// measurement.
    /// </summary>
    public static class TestCables
    {
        /// <summary>
        ///     Return a formatted string that represents all the combinations of the Test cables used.
        /// </summary>
        /// <param name="launchCableEnabled">Wheter ot not the launch cable is enabled.</param>
        /// <param name="launchCableValue">Length of the launch cable used.</param>
        /// <param name="receiveCableEnabled">Wheter ot not the receive cable is enabled.</param>
        /// <param name="receiveCableValue">Length of the receive cable used.</param>
        /// <returns>The formated string that represents the Test cables used.</returns>
        public static string GetTestCablesUsedFormatted(bool launchCableEnabled, double launchCableValue, bool receiveCableEnabled, double receiveCableValue)
        {
            // With both cables off the localized "None" text is returned instead of an empty
            // string.
            if (!launchCableEnabled && !receiveCableEnabled)
            {
                return Properties.Resources.NoneLaunchCord;
            }

            string description = string.Empty;
            if (launchCableEnabled)
            {
                var launchValue = new Distance(launchCableValue);
                // S5 is a format specifier handled by Distance; with both cables on the result is
                // e.g. "L:" then the length, a line break, then "R:" and its length.
                description += string.Format("L{0}{1:S5}", Properties.Resources.Colon, launchValue);
            }

            // The separator is added only between two entries, so a single cable gives a one-line
            // string.
            if (launchCableEnabled && receiveCableEnabled)
            {
                description += Environment.NewLine;
            }

            if (receiveCableEnabled)
            {
                var receiveValue = new Distance(receiveCableValue);
                description += string.Format("R{0}{1:S5}", Properties.Resources.Colon, receiveValue);
            }

            return description;
        }
    }
}
