/*
 * Pulls the tapped item out of an ItemTappedEventArgs, so a tap event can bind directly to the
 * selected object.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ItemTappedEventArgsToSelectedItemConverter : IValueConverter
    {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Values that are not ItemTappedEventArgs, including null, pass through unchanged.
                if(!(value is ItemTappedEventArgs itemTappedEventArgs))
                {
                    return value;
                }

                return itemTappedEventArgs.Item;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
    }
}
