using System;
using System.Globalization;
using Ralsanex.Opm.Core;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// The reference row of a manual result is shown for a loss result only.
    /// </summary>
    public class ManualResultTypeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as MeasurementType? == MeasurementType.Loss;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
