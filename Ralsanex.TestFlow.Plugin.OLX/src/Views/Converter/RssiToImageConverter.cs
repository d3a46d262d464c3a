/*
 * Turns a received signal strength (RSSI) value into one of five signal level image names. Convert
 * accepts only a boxed int and returns null for anything else, including null. The helper compares
 * the value against falling thresholds from the strongest level down and returns the first level
 * reached.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class RssiToImageConverter : IValueConverter
    {
        private const string ImageSourceOfSignalStrengthLevel1 = "ic_signal_strength_level_1.png";

        private const string ImageSourceOfSignalStrengthLevel2 = "ic_signal_strength_level_2.png";

        private const string ImageSourceOfSignalStrengthLevel3 = "ic_signal_strength_level_3.png";

        private const string ImageSourceOfSignalStrengthLevel4 = "ic_signal_strength_level_4.png";

        private const string ImageSourceOfSignalStrengthLevel5 = "ic_signal_strength_level_5.png";

        private const int SignalStrengthLevel1 = 0;

        private const int SignalStrengthLevel2 = -102;

        private const int SignalStrengthLevel3 = -92;

        private const int SignalStrengthLevel4 = -86;

        /// <summary>
        /// The thresholds are used as inclusive lower bounds of each level.
        /// </summary>
        private const int SignalStrengthLevel5 = -77;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int rssi))
            {
                return null;
            }

            return GetSignalStrengthFromRssi(rssi);
        }

        /// <summary>
        /// The checks must run from the highest threshold down, because each test only sets a lower
        /// bound. In the other order, a strong signal would already match level 2.
        /// </summary>
        private static string GetSignalStrengthFromRssi(int rssi)
        {
            // For example, -77 and above gives level 5, -80 gives level 4, -90 gives level 3, -95
            // gives level 2 (it fails -92 and passes -102), and -110 gives level 1.
            if (rssi >= SignalStrengthLevel5)
            {
                return ImageSourceOfSignalStrengthLevel5;
            }

            if (rssi >= SignalStrengthLevel4)
            {
                return ImageSourceOfSignalStrengthLevel4;
            }

            if (rssi >= SignalStrengthLevel3)
            {
                return ImageSourceOfSignalStrengthLevel3;
            }

            if (rssi >= SignalStrengthLevel2)
            {
                return ImageSourceOfSignalStrengthLevel2;
            }

            return ImageSourceOfSignalStrengthLevel1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
