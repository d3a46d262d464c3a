/*
 * Uppercases bound text for display, while ConvertBack returns the value as it arrives and does
 * not restore the original case.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class TextCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // A null or non-string value throws here, and ToUpper uses the current thread culture
            // rather than the culture argument.
            var text = (string)value;
            return text.ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            return value;
        }
    }
}
