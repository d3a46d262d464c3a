/*
 * Turns a boolean into a black arrow image name for the side named by the binding parameter, for
 * the link details navigation. It returns an empty string when the flag is false or the side is
 * not recognised.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class TestNavigationImageConverterForLinkDetails: IValueConverter
    {
        private const string arrowRightBlackImageName = "ArrowRightBlack.png";

        private const string arrowLeftBlackImageName = "ArrowLeftBlack.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool switchState = (bool)value;

            // The parameter must match "Right" or "Left" exactly, and each side gets the arrow
            // pointing its own way, unlike the blue arrow converter.
            switch (parameter.ToString())
            {
                case "Right":
                    if (switchState == true)
                    {
                        return arrowRightBlackImageName;
                    }
                    break;

                case "Left":
                    if (switchState == true)
                    {
                        return arrowLeftBlackImageName;
                    }
                    break;
                default: break;
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
