/*
 * Maps a TestVerdict to the small list icon name, with separate icons for Pass and Fail.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class VerdictToIconConverter : IValueConverter
    {
        private const string passImageName = "ic_Pass_List.png";

        private const string failImageName = "ic_Fail_List.png";

        private const string noStatusImageName = "ic_NoStatus_List.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((TestVerdict)value)
            {
                case TestVerdict.Pass: return passImageName;
                case TestVerdict.Fail: return failImageName;
                // None and every other verdict value share the no-status list icon.
                default: return noStatusImageName;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
