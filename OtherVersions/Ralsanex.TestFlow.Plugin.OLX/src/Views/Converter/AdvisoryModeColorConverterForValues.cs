/*
 * Chooses a text color string for a record that carries both an advisor-mode flag and a verdict.
 * Advisor mode overrides the verdict and gives black. Otherwise a passed verdict is green, failed
 * is red and anything else is grey. A converter parameter equal to the pass-color key turns the
 * green and grey cases black but leaves failed red. A null record also falls back to black.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class AdvisoryModeColorConverterForValues : IValueConverter
    {
        private const string passColor = "#00c800";
        private const string failColor = "#c80000";
        private const string blackColor = "#212528";
        private const string unknownColor = "#d2d2d2";
        private const string verdictColorBlackForPass = "VerdictColorBlackForPass";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var advisorMode = (AdvisorModeWithVerdict)value;
            if (advisorMode != null)
            {
                var verdict = advisorMode.Verdict;

                // The parameter is compared as text, so any object whose ToString gives the key
                // qualifies. A null parameter becomes empty and never matches.
                var passCololrMode = parameter != null ? parameter.ToString() : string.Empty;

                if (advisorMode.IsAdvisorMode)
                {
                    return blackColor;
                }

                switch (verdict)
                {
                    case TestVerdict.Passed:
                        if (passCololrMode == verdictColorBlackForPass)
                        {
                            return blackColor;
                        }

                        return passColor;
                    case TestVerdict.Failed:
                        return failColor;
                    default:
                        if (passCololrMode == verdictColorBlackForPass)
                        {
                            return blackColor;
                        }
                        return unknownColor;
                }
            }

            return blackColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
