/*
 * Turns any value into a null test result, and the binding parameter can invert it.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ObjectToIsNotNullBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the exact, case-sensitive text "Reverse" inverts the result to value == null;
            // any other parameter is ignored.
            if (parameter != null && parameter.ToString() == "Reverse")
            {
                return value == null;
            }

            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
