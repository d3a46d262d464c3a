using System;
using System.Globalization;

using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// Font size of the main value of a single wavelength result: smaller for longer texts.
    /// </summary>
    public class SingleWavelengthFontConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int length = (value as string)?.Length ?? 0;
            if (length <= 6) return 60d;
            if (length <= 8) return 48d;
            return 36d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
