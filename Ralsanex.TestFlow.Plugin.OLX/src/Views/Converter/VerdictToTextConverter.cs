/*
 * Maps a TestVerdict to localized display text from the plugin's resource strings.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class VerdictToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((TestVerdict)value)
            {
                case TestVerdict.Pass: return Resources.Resources.Pass;
                case TestVerdict.Fail: return Resources.Resources.Fail;
                // Only the unknown text is upper-cased here, using the current culture; the Pass
                // and Fail strings are returned exactly as stored.
                default: return Resources.Resources.Unknown.ToUpper();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
