/*
 * Converts a SelectedItemChangedEventArgs into its SelectedItem for bindings, and converting back
 * is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class SelectedItemEventArgsToSelectedItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other value, including null, passes through unchanged, so a plain string comes
            // back as is.
            return !(value is SelectedItemChangedEventArgs selectedItemArgs)
                ? value
                : selectedItemArgs.SelectedItem;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
