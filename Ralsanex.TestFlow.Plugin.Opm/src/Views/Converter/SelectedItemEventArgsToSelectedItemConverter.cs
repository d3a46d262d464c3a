using System;
using System.Globalization;

using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// Gives the item of the list event args (tapped or selected); any other value is passed on.
    /// </summary>
    public class SelectedItemEventArgsToSelectedItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ItemTappedEventArgs itemTappedEventArgs)
            {
                return itemTappedEventArgs.Item;
            }

            return value is SelectedItemChangedEventArgs selectedItemArgs ? selectedItemArgs.SelectedItem : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
