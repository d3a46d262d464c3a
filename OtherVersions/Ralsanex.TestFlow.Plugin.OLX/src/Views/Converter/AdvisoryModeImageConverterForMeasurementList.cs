/*
 * Binding converter that returns one star icon for any bound value; the icon is taken from
 * ResourceHelper when the converter is built and held in StarImageSource, which XAML can replace.
 */
using System;
using System.Globalization;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class AdvisoryModeImageConverterForMeasurementList : IValueConverter
    {
        public FileImageSource StarImageSource { get; set; }
        public AdvisoryModeImageConverterForMeasurementList()
        {
            this.StarImageSource = ResourceHelper.Icons.OLX.StarIcon;
        }

        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // Value, parameter and culture are ignored, so every row gets the same image, even
            // when the value is null.
            return this.StarImageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            return value;
        }
    }
}
