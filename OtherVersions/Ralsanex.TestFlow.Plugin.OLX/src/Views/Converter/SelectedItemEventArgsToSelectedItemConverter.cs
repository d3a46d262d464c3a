/*
 * Pulls the chosen item out of a ListView selection or tap event, so an event-to-command binding
 * can pass the item itself; it works one way only, because ConvertBack throws.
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
            var eventArgs = value as SelectedItemChangedEventArgs;
            // A SelectedItemChangedEventArgs with a null SelectedItem falls through to the tap
            // cast and yields null, and any other input type also yields null.
            return eventArgs?.SelectedItem ?? (value as ItemTappedEventArgs)?.Item;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
