/*
 * Turns a TestVerdict binding value into a hex color string: grey when the verdict is Unknown,
 * blue for every other verdict. Only one-way binding is supported, since converting back throws.
 */
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class AdvisoryModeColorConverter : IValueConverter
    {
        private const String unknownColor = "#d2d2d2";
        private const String advisorModeColor = "#0069aa";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            #region AdvisoryMode - ColorConverter 

            // Unboxing needs a boxed TestVerdict; a null value throws here.
            if ((TestVerdict)value == TestVerdict.Unknown)
            {
                return unknownColor;
            }

            return advisorModeColor;

            #endregion
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
