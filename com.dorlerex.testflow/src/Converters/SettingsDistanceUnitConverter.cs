/*
 * Translates the stored unit names "Metric" and "Imperial" into localized display text and back.
 * Unlike DistanceUnitConverter, it works on plain strings rather than the enum, and anything else
 * maps to an empty string.
 */
using System;
using System.Globalization;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class SettingsDistanceUnitConverter : IValueConverter
    {
        private const string DISTANCE_UNIT_METRIC = "Metric";
        private const string DISTANCE_UNIT_IMPERIAL = "Imperial";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Matching is case-sensitive, so "metric" or null falls to the default case. A value
            // that is not a string makes the cast throw.
            switch ((string)value)
            {
                case DISTANCE_UNIT_METRIC:
                    return ResourceTestFlowMobile.DISTANCE_METRIC;
                case DISTANCE_UNIT_IMPERIAL:
                    return ResourceTestFlowMobile.DISTANCE_IMPERIAL;
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The edited text must equal the localized resource exactly, or the empty string comes
            // back.
            var text = (string)value;

            if (text == ResourceTestFlowMobile.DISTANCE_METRIC)
            {
                return DISTANCE_UNIT_METRIC;
            }

            if (text == ResourceTestFlowMobile.DISTANCE_IMPERIAL)
            {
                return DISTANCE_UNIT_IMPERIAL;
            }

            return string.Empty;
        }
    }
}
