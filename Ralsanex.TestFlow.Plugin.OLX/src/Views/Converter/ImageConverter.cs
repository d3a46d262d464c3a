/*
 * Turns a boolean into a blue arrow image name for the side named by the binding parameter. It
 * returns an empty string when the flag is false or the side is not recognised.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ImageConverter: IValueConverter
    {
        /// <summary>
        /// The side name and the arrow direction cross over: the "Left" parameter shows this
        /// right-pointing image.
        /// </summary>
        private const string arrowRightLightImageName = "ArrowRightBlue.png";

        private const string arrowLeftLightImageName = "ArrowLeftBlue.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool switchState = (bool)value;

            // Matching is exact and case-sensitive on "Left" and "Right"; any other text falls
            // through to the empty result.
            switch (parameter.ToString())
            {
                case "Left":
                    if (switchState == true)
                    {
                        return arrowRightLightImageName;
                    }
                    break;

                case "Right":
                    if (switchState == true)
                    {
                        return arrowLeftLightImageName;
                    }
                    break;
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
