using System;
using System.Globalization;
using Ralsanex.Opm.Core;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// Label of a manual result verdict.
    /// </summary>
    public class ManualResultVerdictConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as TestVerdict?)
            {
                case TestVerdict.Pass: return Resources.Resources.VerdictPass;
                case TestVerdict.Fail: return Resources.Resources.VerdictFail;
                default: return Resources.Resources.VerdictNone;
            }
        }

        /// <summary>
        /// The verdict whose label is the text; any other text gives None.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Equals(value, Resources.Resources.VerdictPass)) return TestVerdict.Pass;
            if (Equals(value, Resources.Resources.VerdictFail)) return TestVerdict.Fail;
            return TestVerdict.None;
        }
    }
}
