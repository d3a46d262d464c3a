/*
 * Upper-cases bound text on iOS and passes it through unchanged on other platforms.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class TextCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string textToConvert = (string)value;
            // ToUpper uses the current culture's casing rules.
            if (Device.RuntimePlatform == Device.iOS)
            {
                return textToConvert.ToUpper();
            }

            return textToConvert;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
