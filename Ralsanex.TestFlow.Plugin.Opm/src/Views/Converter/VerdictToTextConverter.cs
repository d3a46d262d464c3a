/*
 * Maps a TestVerdict to its resource label for display: Pass and Fail get their own texts, and
 * every other verdict gets the None text; it only converts one way.
 */
using System;
using System.Globalization;
using Ralsanex.Opm.Core;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// Verdict text of a result.
    /// </summary>
    public class VerdictToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed directly, so a null value throws instead of giving the None
            // text.
            switch ((TestVerdict)value)
            {
                case TestVerdict.Pass: return Resources.Resources.VerdictPass;
                case TestVerdict.Fail: return Resources.Resources.VerdictFail;
                default: return Resources.Resources.VerdictNone;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
