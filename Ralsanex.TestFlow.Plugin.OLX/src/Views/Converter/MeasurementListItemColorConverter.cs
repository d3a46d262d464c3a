/*
 * Maps a sync flag to the text colour of a measurement list item, returned as a hex colour string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{    
    public class MeasurementListItemColorConverter : IValueConverter
    {
        private const string syncColor = "#000000";

        private const string notSyncColor = "#999999";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isSync = (bool)value;

            // True gives the black colour; false gives the grey colour, so rows that are not
            // synced look dimmed.
            if (isSync)
            {
                return syncColor;
            }

            return notSyncColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
