/*
 * Maps a TestVerdict to the background image of an element link and puts an optional parameter in
 * front of the name. Unlike the element-based verdict converters, every verdict yields an image
 * name here.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ElementVerdictToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TestVerdict verdict = (TestVerdict)value;
            string ElementVerdictIcon = string.Empty;
            switch (verdict)
            {
                case TestVerdict.Pass:
                    ElementVerdictIcon = "ElementLinkBackgroundPass.png";
                    break;
                case TestVerdict.Fail:
                    ElementVerdictIcon = "ElementLinkBackgroundFail.png";
                    break;
                // None and any other verdict value share the no-status background.
                case TestVerdict.None:
                default:
                    ElementVerdictIcon = "ElementLinkBackgroundNoStatus.png";
                    break;
            }

            // The parameter is a text prefix, e.g. "Small" gives
            // "SmallElementLinkBackgroundPass.png".
            if (parameter != null)
                return parameter + ElementVerdictIcon;

            return ElementVerdictIcon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
