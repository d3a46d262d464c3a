/*
 * Picks a hex color string for a verdict shown in advisory mode. An unknown verdict gets grey, and
 * every other verdict gets the same blue.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class AdvisoryModeColorConverter : Xamarin.Forms.IValueConverter
    {
        private const string unknownColor = "#d2d2d2";
        private const string advisorModeColor = "#0069aa";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed TestVerdict, because unboxing null or another type
            // throws here.
            TestVerdict testVerdict = (TestVerdict)value;

            if (testVerdict == TestVerdict.Unknown)
            {
                return unknownColor;
            }

            return advisorModeColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
