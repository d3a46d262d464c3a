using System;
using System.Globalization;

using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// Wavelength text of a manual result row: the value with its unit, or the placeholder when empty.
    /// </summary>
    public class ManualResultWavelengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string wavelength = value?.ToString();
            return string.IsNullOrEmpty(wavelength)
                ? Resources.Resources.ManualResultWavelengthPlaceholder
                : wavelength + " " + Resources.Resources.ManualResultWavelengthUnit;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
