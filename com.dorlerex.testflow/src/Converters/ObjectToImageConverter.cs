using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    /// <summary>
    /// A plug-in's menu icon (an Image or an ImageSource) as an image source.
    /// </summary>
    public class ObjectToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Image image ? image.Source : value as ImageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
