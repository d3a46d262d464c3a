using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    /// <summary>
    /// Connector icons win over fibre icons; with no matching flag the result is empty, or just the
    /// parameter text.
    /// </summary>
    public class ElementLeftIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var imageStatus = (LinkElementLeftRightImages)value;
            string icon = "";

            if ((imageStatus & LinkElementLeftRightImages.LeftConnectorOnLink) == LinkElementLeftRightImages.LeftConnectorOnLink)
            {
                icon = "ElementTypeConnectorOnLink.png";
            }
            else if ((imageStatus & LinkElementLeftRightImages.LeftConnectorOffLink) == LinkElementLeftRightImages.LeftConnectorOffLink)
            {
                icon = "ElementTypeConnectorOffLink.png";
            }
            else if (icon == "")
            {
                if ((imageStatus & LinkElementLeftRightImages.LeftFiberOnLink) == LinkElementLeftRightImages.LeftFiberOnLink)
                {
                    icon = "ElementTypeFiberOnLink.png";
                }
                else if ((imageStatus & LinkElementLeftRightImages.LeftFiberOffLink) == LinkElementLeftRightImages.LeftFiberOffLink)
                {
                    icon = "ElementTypeFiberOffLink.png";
                }
            }

            // A non-null parameter is prepended as a size or variant prefix.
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
