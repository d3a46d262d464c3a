/*
 * Turns a bool into a Grid row or column size: visible gives one star of space and hidden gives
 * zero, which collapses the row or column.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    [Preserve(AllMembers = true)]
    public class GridVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null counts as visible, so an unset binding leaves the row at full size.
            if (object.Equals(value, null))
            {
                return new GridLength(1, GridUnitType.Star);
            }
            var result = (bool)value;
            // Any non-null parameter inverts the flag. For example, value true with parameter "x"
            // yields GridLength(0).
            if (parameter != null)
            {
                result = !result;
            }

            if (result)
            {
                return new GridLength(1, GridUnitType.Star);
            }
            else
            {
                return new GridLength(0);
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
