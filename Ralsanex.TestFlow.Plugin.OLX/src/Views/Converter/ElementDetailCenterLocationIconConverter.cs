/*
 * Maps a LinkElementCenterImages flag value to the file name of the icon drawn at an element's
 * centre, or to an empty string when no listed flag matches. The checks run in a fixed order and
 * the first match wins. A non-null binding parameter is put in front of the chosen name.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ElementDetailCenterLocationIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var imageStatus = (LinkElementCenterImages)value;
            string icon = "";

            // Any single ReferenceAB bit clears the icon, even when A or B bits are also set; each
            // later test needs every bit of its own flag.
            if ((imageStatus & LinkElementCenterImages.ReferenceAB) != 0)
            {
                icon = string.Empty;
            }
            else if ((imageStatus & LinkElementCenterImages.AB) == LinkElementCenterImages.AB)
            {
                icon = "ElementAB.png";
            }
            else if ((imageStatus & LinkElementCenterImages.A) == LinkElementCenterImages.A)
            {
                icon = "ElementA.png";
            }
            else if ((imageStatus & LinkElementCenterImages.B) == LinkElementCenterImages.B)
            {
                icon = "ElementB.png";
            }

            // The parameter's text becomes a prefix, e.g. "Small" with ElementA gives
            // "SmallElementA.png".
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
