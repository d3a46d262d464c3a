/*
 * Binding converter for measurement list item colours that returns ThemeHelper's default colour
 * for every input, while ConvertBack returns the value as given.
 */
using System;
using System.Globalization;
using Ralsanex.TestFlow.Plugin.OLX.Helpers;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class MeasurementListItemColorConverter : IValueConverter
    {
        public Color Color { get; set; }
        public MeasurementListItemColorConverter()
        {
            this.Color = new Color(0, 0, 0, 0.6);
        }

        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // The result depends only on ThemeHelper.GetDefaultColor, so null or any other input
            // is accepted.
            return ThemeHelper.GetDefaultColor();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            return value;
        }
    }
}
