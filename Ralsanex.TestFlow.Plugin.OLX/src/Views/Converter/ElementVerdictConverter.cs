/*
 * Chooses a pass or fail verdict icon for a LinkElementCore and can put an optional parameter in
 * front of the icon name. Verdicts other than Pass and Fail, and a null element, leave the name
 * empty.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ElementVerdictConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LinkElementCore linkElement = (LinkElementCore)value;
            string icon = string.Empty;
            // A null binding value casts to null, and that case skips the switch.
            if (linkElement != null)
            {
                switch (linkElement.TestVerdict)
                {
                    case TestVerdict.Pass:
                        {
                            // ShowAsFail overrides a passing verdict, so a Pass element with
                            // ShowAsFail set shows the fail icon.
                            icon = linkElement.ShowAsFail ? "ic_Fail.png" : "ic_Pass.png";
                            break;
                        }
                    case TestVerdict.Fail:
                        {
                            icon = "ic_Fail.png";
                            break;
                        }
                }
            }
            // The parameter's text is prepended, e.g. "Small" with Pass gives "Smallic_Pass.png".
            if (parameter != null)
                return parameter + icon;
            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
