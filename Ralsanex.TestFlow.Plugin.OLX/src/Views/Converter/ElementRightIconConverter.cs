/*
 * Produces the image file name for the right end of a link element from a
 * LinkElementLeftRightImages value. It uses the same order as the left-end converter: connector
 * state first, then fibre state, then an optional parameter prefix. The binding must be one-way,
 * since ConvertBack throws.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    /// <summary>
    /// Connector flags take priority; fibre flags are consulted only when no connector flag
    /// matched.
    /// </summary>
    public class ElementRightIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value makes the unboxing cast throw, so the binding source has to supply a
            // flag value.
            var imageStatus = (LinkElementLeftRightImages)value;
            string icon = "";

            if ((imageStatus & LinkElementLeftRightImages.Connector_On) == LinkElementLeftRightImages.Connector_On)
            {
                icon = "ElementTypeConnectorOnLink.png";
            }
            else if ((imageStatus & LinkElementLeftRightImages.Connector_Off) == LinkElementLeftRightImages.Connector_Off)
            {
                icon = "ElementTypeConnectorOffLink.png";
            }
            else if (icon == "")
            {
                // Reached only when no connector flag matched; on-link is tested before off-link,
                // so a value with both fibre flags gives "ElementTypeFiberOnLink.png".
                if ((imageStatus & LinkElementLeftRightImages.Fiber_On) == LinkElementLeftRightImages.Fiber_On)
                {
                    icon = "ElementTypeFiberOnLink.png";
                }
                else if ((imageStatus & LinkElementLeftRightImages.Fiber_Off) == LinkElementLeftRightImages.Fiber_Off)
                {
                    icon = "ElementTypeFiberOffLink.png";
                }
            }

            // The parameter is prefixed to the file name, for example "Small" gives
            // "SmallElementTypeConnectorOnLink.png".
            if (parameter != null)
            {
                return parameter + icon;
            }

            // With no matching flag and no parameter, the result is an empty string.
            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
