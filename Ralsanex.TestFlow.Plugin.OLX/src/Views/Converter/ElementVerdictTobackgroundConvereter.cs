/*
 * Maps a LinkElementCore's verdict to one of the small link background images. Unlike the other
 * element-based verdict converters, it falls back to a no-status image for unlisted verdicts.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ElementVerdictTobackgroundConvereter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LinkElementCore linkElement = (LinkElementCore)value;
            string icon = string.Empty;
            // A null element skips the switch and returns an empty string, not the no-status
            // image.
            if (linkElement != null)
            {
                switch (linkElement.TestVerdict)
                {
                    case TestVerdict.Pass:
                        // ShowAsFail makes a passing element use the fail background.
                        icon = linkElement.ShowAsFail ? "SmallElementLinkBackgroundFail.png" : "SmallElementLinkBackgroundPass.png";
                        break;
                    case TestVerdict.Fail:
                        icon = "SmallElementLinkBackgroundFail.png";
                        break;
                    // Verdicts other than Pass and Fail get the small no-status background.
                    default:
                        icon = "SmallElementLinkBackgroundNoStatus.png";
                        break;
                }
            }
            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
