using System;
using System.Globalization;
using Ralsanex.Opm.Core;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// List icon of a result from its Status text (a TestVerdict name); no icon when not Pass or Fail.
    /// </summary>
    public class VerdictToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Enum.TryParse(value as string, true, out TestVerdict verdict))
            {
                if (verdict == TestVerdict.Pass) return "opm_SmallPASS.png";
                if (verdict == TestVerdict.Fail) return "opm_SmallFAIL.png";
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
