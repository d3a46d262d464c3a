/*
 * Picks the OX1 element icon from LinkElementLeftRightImages flags, or returns an empty string
 * when neither OX1 flag is fully set, and puts an optional parameter in front of the name.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ElementOX1IconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var imageStatus = (LinkElementLeftRightImages)value;
            string icon = "";

            // OX1 is checked before OX1Cropped, so a value that holds both gives the uncropped
            // icon.
            if ((imageStatus & LinkElementLeftRightImages.OX1) == LinkElementLeftRightImages.OX1)
            {
                icon = "ElementTypeOX1.png";
            }
            else if ((imageStatus & LinkElementLeftRightImages.OX1Cropped) == LinkElementLeftRightImages.OX1Cropped)
            {
                icon = "ElementTypeOX1Cropped.png";
            }

            // The parameter's own text is the prefix, e.g. "Small" gives
            // "SmallElementTypeOX1.png".
            if (parameter != null)
            {
                return parameter + icon;
            }

            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
