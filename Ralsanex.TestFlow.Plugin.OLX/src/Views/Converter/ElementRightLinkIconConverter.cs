/*
 * Picks the fibre link icon for the right side of an element from LinkElementLeftRightImages
 * flags, or returns an empty string when neither fibre flag is fully set.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ElementRightLinkIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var imageStatus = (LinkElementLeftRightImages)value;
            string icon = "";

            // Fiber_On wins over Fiber_Off when both are present.
            if ((imageStatus & LinkElementLeftRightImages.Fiber_On) == LinkElementLeftRightImages.Fiber_On)
            {
                icon = "ElementTypeFiberOnLink.png";
            }
            else if ((imageStatus & LinkElementLeftRightImages.Fiber_Off) == LinkElementLeftRightImages.Fiber_Off)
            {
                icon = "ElementTypeFiberOffLink.png";
            }

            // Unlike the left-link converter, the parameter's own text is the prefix, so "Small"
            // gives "SmallElementTypeFiberOffLink.png".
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
