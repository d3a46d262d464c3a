/*
 * Turns a boolean binding into a row background: true gives the Color property, which the
 * constructor sets and XAML can replace, and false gives ThemeHelper's default colour.
 */
using System;
using System.Globalization;
using Ralsanex.TestFlow.Plugin.OLX.Helpers;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ListBackgroundColorConverter : IValueConverter
    {
        public Color Color { get; set; }
        public ListBackgroundColorConverter()
        {
            this.Color = new Color(0.815, 0.815, 0.815);
        }

        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // Unboxing throws for a null or non-bool value, so the bound property must be a bool.
            var result = (bool) value;
            if (result) return this.Color;
            return ThemeHelper.GetDefaultColor();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            return value;
        }
    }
}
