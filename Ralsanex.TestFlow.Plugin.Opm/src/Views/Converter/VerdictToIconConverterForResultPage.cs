/*
 * Maps a TestVerdict to the small pass or fail icon file name for the result page; every other
 * verdict gives null.
 */
using System;
using System.Globalization;
using Ralsanex.Opm.Core;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// Verdict icon of the result page; no icon when not Pass or Fail.
    /// </summary>
    public class VerdictToIconConverterForResultPage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed directly to TestVerdict, so the source must supply that enum,
            // unlike VerdictToIconConverter, which parses a Status string.
            switch ((TestVerdict)value)
            {
                case TestVerdict.Pass: return "opm_SmallPASS.png";
                case TestVerdict.Fail: return "opm_SmallFAIL.png";
                default: return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
