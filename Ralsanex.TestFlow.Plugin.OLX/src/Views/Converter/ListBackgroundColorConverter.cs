/*
 * Maps a focus flag to a list row background. A focused row gets a transparent Color and an
 * unfocused row gets the white hex string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{    
    class ListBackgroundColorConverter : IValueConverter
    {
        private const string whiteColor = "#ffffff";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isFocused = (bool)value;

            // Focus makes the row see-through; all other rows get the white value defined above.
            if (isFocused)
            {
                return Color.Transparent;
            }

            return whiteColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
