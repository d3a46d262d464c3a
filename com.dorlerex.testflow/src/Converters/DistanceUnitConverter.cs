/*
 * Turns a DistanceUnitType into its localized label from ResourceTestFlowMobile, and maps those
 * exact label strings back to the enum. Anything unrecognized becomes an empty string in either
 * direction.
 */
using System;
using System.Globalization;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class DistanceUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DistanceUnitType)
            {
                switch ((DistanceUnitType)value)
                {
                    case DistanceUnitType.Metric:
                        return ResourceTestFlowMobile.DISTANCE_UNIT_METRIC;
                    case DistanceUnitType.Imperial:
                        return ResourceTestFlowMobile.DISTANCE_UNIT_IMPERIAL;
                }
            }

            // Reached for null, for values that are not enums, and for any enum member other than
            // Metric and Imperial.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws if the edited value is not a string. The comparison is exact and ordinal, so
            // the text must equal the resource string character for character.
            var text = (string)value;

            if (text == ResourceTestFlowMobile.DISTANCE_UNIT_METRIC)
            {
                return DistanceUnitType.Metric;
            }

            if (text == ResourceTestFlowMobile.DISTANCE_UNIT_IMPERIAL)
            {
                return DistanceUnitType.Imperial;
            }

            return string.Empty;
        }
    }
}
