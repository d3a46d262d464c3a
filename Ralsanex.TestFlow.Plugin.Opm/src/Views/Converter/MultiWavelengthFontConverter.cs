using System;
using System.Globalization;

using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// Font size of a value row of a multi wavelength result: smaller for longer texts.
    /// </summary>
    public class MultiWavelengthFontConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int length = (value as string)?.Length ?? 0;
            if (length <= 6) return 28d;
            if (length <= 8) return 24d;
            return 20d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
