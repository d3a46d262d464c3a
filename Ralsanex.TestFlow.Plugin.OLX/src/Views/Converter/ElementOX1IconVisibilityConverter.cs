/*
 * Turns LinkElementCenterImages flags into a visibility boolean for an element's icon.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ElementOX1IconVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var imageStatus = (LinkElementCenterImages)value;

            // Any ReferenceAB bit hides the icon, which is the same test the centre icon converter
            // uses to leave its name empty.
            if ((imageStatus & LinkElementCenterImages.ReferenceAB) != 0)
                return false;
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
