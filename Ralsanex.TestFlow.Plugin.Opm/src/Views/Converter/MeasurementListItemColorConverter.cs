/*
 * Picks a text colour from a boolean binding: true gives black (#000000) and false gives grey
 * (#999999).
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// Synchronized results are listed in black, the others in grey.
    /// </summary>
    public class MeasurementListItemColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is cast straight to bool, so the binding source must supply a bool.
            return (bool)value ? Color.FromHex("#000000") : Color.FromHex("#999999");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
