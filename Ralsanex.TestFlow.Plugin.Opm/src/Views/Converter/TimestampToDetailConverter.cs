using System;
using System.Globalization;

using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// Date and time text of a result or of a meter's last connection, in the current culture.
    /// </summary>
    public class TimestampToDetailConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case DateTime dateTime:
                    return dateTime.ToString("g", CultureInfo.CurrentCulture);
                case DateTimeOffset dateTimeOffset:
                    return dateTimeOffset.LocalDateTime.ToString("g", CultureInfo.CurrentCulture);
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
