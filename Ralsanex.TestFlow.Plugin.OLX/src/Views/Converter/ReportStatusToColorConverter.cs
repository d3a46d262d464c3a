/*
 * Maps a checked flag to a row colour given as an ARGB hex string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ReportStatusToColorConverter : IValueConverter
    {
        private const string white = "#ffffffff";
        private const string lightSlateGray = "#ff778899";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isChecked = (bool)value;

            // Unchecked rows get white and checked rows get light slate grey.
            if (isChecked == false)
            {
                return white;
            }
            else
            {
                return lightSlateGray;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
