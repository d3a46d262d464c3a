/*
 * Formats a Timestamp for a detail view: a time equal to the local epoch becomes the Olx_NA
 * resource string, and any other time is returned as its DateTime for the binding to display.
 */
using System;
using System.Globalization;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class TimestampToDetailConverter : IValueConverter
    {
        public FileImageSource GreenTickIconSource { get; set; }
        public TimestampToDetailConverter()
        {
            this.GreenTickIconSource = ResourceHelper.Icons.OLX.GreenTickIcon;
        }

        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            var timestamp = (TestFlowMobile.SDK.Api.Timestamp)value;
            // DateTime equality compares ticks only and ignores the DateTimeKind.Local marker, so
            // a Time with the same ticks but Utc or Unspecified kind also gives Olx_NA. A null or
            // non-Timestamp value throws before this check.
            if (timestamp.Time == new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local))
            {
                return OlxResources.Olx_NA;
            }
            else
                return timestamp.Time;
        }
        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            return value;
        }
    }
}
