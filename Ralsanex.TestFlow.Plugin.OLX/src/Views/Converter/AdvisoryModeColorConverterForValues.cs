/*
 * Picks the text color for a value from an AdvisorModeWithVerdict. Advisory mode always yields
 * black; otherwise the verdict gives green for Pass, red for Fail and grey for anything else. A
 * converter parameter equal to the string VerdictColorBlackForPass turns the Pass and fallback
 * colors black as well, while Fail stays red.
 */
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class AdvisoryModeColorConverterForValues : IValueConverter
    {
        private const String passColor = "#00c800";
        private const String failColor = "#c80000";
        private const String blackColor = "#212528";
        private const String unknownColor = "#d2d2d2";
        private const String verdictColorBlackForPass = "VerdictColorBlackForPass";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            #region Figure 16 - AdvisoryMode - ColorConverter ForValues

            // this converter is needed, because of different text color depending
            // on verdict or AdvisoryMode

            var advisor = (AdvisorModeWithVerdict)value;
            // A null value skips all verdict logic and falls through to black.
            if (advisor != null)
            {
                TestVerdict verdict = advisor.Verdict;

                // Inside this branch the parameter must be non-null, because ToString is called on
                // it before any check.
                String parm = parameter.ToString();

                // AdvisoryMode
                if (advisor.IsAdvisorMode)
                {
                    // Advisory mode wins over the verdict, so the parameter is ignored here.
                    return blackColor;
                }
                
                // Threshold - Verdict
                switch (verdict)
                {          
                    case TestVerdict.Pass:
                        if (parm == verdictColorBlackForPass)
                        {
                            return blackColor;
                        }
                        
                        return passColor;
                    case TestVerdict.Fail:
                        return failColor;
                    default:
                        // Example: verdict Unknown with parameter VerdictColorBlackForPass gives
                        // black; with any other parameter it gives grey.
                        if (parm == verdictColorBlackForPass)
                        {
                            return blackColor;
                        }

                        return unknownColor;
                }
            }

            return blackColor;

            #endregion
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
