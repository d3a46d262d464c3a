/*
 * Maps a LinkElementCore's verdict to a link status icon, with no parameter prefix. It returns an
 * empty string for a null element or for a verdict other than Pass or Fail.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ElementVerdictToLinkStatusIcon : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LinkElementCore linkElement = (LinkElementCore)value;
            string icon = string.Empty;
            // The null check also covers an unset binding, because casting null yields null.
            if (linkElement != null)
            {
                switch (linkElement.TestVerdict)
                {
                    case TestVerdict.Pass:
                        // ShowAsFail turns a passing element's icon into the fail icon.
                        icon = linkElement.ShowAsFail ? "ElementLinkFail.png" : "ElementLinkPass.png";
                        break;
                    case TestVerdict.Fail:
                        icon = "ElementLinkFail.png";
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
