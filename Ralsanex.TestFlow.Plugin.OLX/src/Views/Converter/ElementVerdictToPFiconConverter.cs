/*
 * Picks a full-size pass, fail or no-status background image for a LinkElementCore from its test
 * verdict and its ShowAsFail flag. A non-null converter parameter is put in front of the file
 * name.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    /// <summary>
    /// Full-size background image; ShowAsFail overrides a passed verdict.
    /// </summary>
    public class ElementVerdictToPFiconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value passes this reference cast and yields an empty string, but an object
            // that is not a LinkElementCore makes the cast throw.
            LinkElementCore linkElement = (LinkElementCore)value;
            string icon = string.Empty;
            if (linkElement != null)
            {
                switch (linkElement.TestVerdict)
                {
                    case TestVerdict.Pass:
                        icon = linkElement.ShowAsFail ? "ElementLinkBackgroundFail.png" : "ElementLinkBackgroundPass.png";
                        break;
                    case TestVerdict.Fail:
                        icon = "ElementLinkBackgroundFail.png";
                        break;
                    // Any verdict other than Pass or Fail, such as None, gets the no-status image,
                    // so every non-null element gets a file name.
                    default:
                        icon = "ElementLinkBackgroundNoStatus.png";
                        break;
                }
            }
            // The empty check stops a null element from turning into the bare prefix, unlike the
            // sibling converters.
            if (parameter != null && !string.IsNullOrEmpty(icon))
                return parameter + icon;
            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
