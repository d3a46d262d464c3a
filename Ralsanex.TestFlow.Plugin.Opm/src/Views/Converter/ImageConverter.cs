/*
 * Picks an arrow image file name from a bool flag and a "Left" or "Right" parameter. An empty
 * string means no image is shown.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    class ImageConverter : IValueConverter
    {
        const string ARROW_RIGHT_LIGHT_IMAGE_NAME = "opm_ArrowRightBlue.png";
        const string ARROW_LEFT_LIGHT_IMAGE_NAME = "opm_ArrowLeftBlue.png";
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-bool value throws InvalidCastException here.
            bool isUpDown = (bool)value;

            // A null parameter throws here. Traced cases: Left with true gives the right arrow,
            // and Right with true gives the left arrow. False, or any other parameter, gives an
            // empty string.
            switch (parameter.ToString())
            {
                case "Left":
                    if (isUpDown) return ARROW_RIGHT_LIGHT_IMAGE_NAME;
                    // Left with false breaks out of the switch and reaches the final empty string.
                    break;
                case "Right":
                    if (!isUpDown) return string.Empty;
                    return ARROW_LEFT_LIGHT_IMAGE_NAME;
                default:
                    return string.Empty;
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
