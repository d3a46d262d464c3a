/*
 * Only bindings toward the view work: ConvertBack throws NotImplementedException. Convert unboxes
 * the value, so null or a non-bool throws, and a true value lets whatever is behind the list show
 * through.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// Transparent list while the no-measurement view shows, white otherwise.
    /// </summary>
    public class ListBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? Color.Transparent : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
