/*
 * Maps a TestVerdict to a hex text colour. The binding parameter can switch passing and unknown
 * verdicts to black, while a failed verdict stays red in every case.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class VerdictToColorConverter : IValueConverter
    {
        private const string passColor = "#00c800";

        private const string failColor = "#c80000";

        private const string blackColor = "#212528";

        private const string unknownColor = "#d2d2d2";

        /// <summary>
        /// The parameter text compared against this value; the comparison is exact and
        /// case-sensitive.
        /// </summary>
        private const string verdictColorBlackForPass = "VerdictColorBlackForPass";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TestVerdict measurementVerdict = (TestVerdict)value;
            string isLinkDetailsStatusParameter = parameter.ToString();
            switch (measurementVerdict)
            {
                case TestVerdict.Pass:
                    if (isLinkDetailsStatusParameter == verdictColorBlackForPass)
                    {
                        return blackColor;
                    }
                    else
                    {
                        return passColor;
                    }

                // Fail ignores the parameter and always returns the fail colour.
                case TestVerdict.Fail: return failColor;

                // None and any other verdict give black under the black-for-pass parameter and
                // light grey otherwise.
                default:
                    if (isLinkDetailsStatusParameter == verdictColorBlackForPass)
                    {
                        return blackColor;
                    }
                    else
                    {
                        return unknownColor;
                    }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
