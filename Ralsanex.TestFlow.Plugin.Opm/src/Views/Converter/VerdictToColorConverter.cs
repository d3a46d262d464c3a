/*
 * Turns a TestVerdict into the colour a result shows: one colour for a pass, one for a fail and
 * one for any other verdict, with a single shared colour replacing the pass and other colours when
 * the binding sends the parameter.
 */
using System;
using System.Globalization;
using Ralsanex.Opm.Core;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// Verdict colour; with the parameter "VerdictColorBlackForPass" a pass and an unknown verdict are black.
    /// </summary>
    public class VerdictToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is compared by its ToString text, so a null parameter or any other
            // text keeps the usual colours.
            bool blackForPass = parameter?.ToString() == "VerdictColorBlackForPass";
            // The value is unboxed straight to TestVerdict, so null throws rather than reaching
            // the default case.
            switch ((TestVerdict)value)
            {
                case TestVerdict.Pass: return blackForPass ? Color.FromHex("#212528") : Color.FromHex("#00c800");
                case TestVerdict.Fail: return Color.FromHex("#c80000");
                default: return blackForPass ? Color.FromHex("#212528") : Color.FromHex("#d2d2d2");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
