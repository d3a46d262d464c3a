/*
 * Picks one of five signal strength icon file names from an integer RSSI in dBm, checking
 * thresholds from strongest to weakest.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// Signal strength icon of a meter from its RSSI in dBm.
    /// </summary>
    public class RssiToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a boxed int, including null, gives no icon.
            if (!(value is int rssi))
            {
                return null;
            }

            // Thresholds are lower bounds checked in order, so -80 fails -77, passes -86 and gets
            // level 4; anything below -102 gets level 1.
            if (rssi >= -77) return "ic_signal_strength_level_5.png";
            if (rssi >= -86) return "ic_signal_strength_level_4.png";
            if (rssi >= -92) return "ic_signal_strength_level_3.png";
            if (rssi >= -102) return "ic_signal_strength_level_2.png";
            return "ic_signal_strength_level_1.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
