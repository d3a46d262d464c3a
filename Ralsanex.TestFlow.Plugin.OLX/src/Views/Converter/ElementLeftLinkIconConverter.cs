/*
 * Picks the fibre link icon for the left side of an element from LinkElementLeftRightImages flags,
 * or returns an empty string when neither fibre flag is fully set.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ElementLeftLinkIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var imageStatus = (LinkElementLeftRightImages)value;
            string icon = "";

            // Fiber_On is tested first, so a value that carries both flags shows the "on" icon.
            if ((imageStatus & LinkElementLeftRightImages.Fiber_On) == LinkElementLeftRightImages.Fiber_On)
            {
                icon = "ElementTypeFiberOnLink.png";
            }
            else if ((imageStatus & LinkElementLeftRightImages.Fiber_Off) == LinkElementLeftRightImages.Fiber_Off)
            {
                icon = "ElementTypeFiberOffLink.png";
            }

            // Any non-null parameter, whatever its text, selects the small variant, e.g.
            // "SmallElementTypeFiberOnLink.png".
            if (parameter != null)
            {
                icon = "Small" + icon;
            }

            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
