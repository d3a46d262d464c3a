/*
 * Formats a bound DateTime as a short date in local time, using the current thread culture, not
 * the culture argument; null becomes an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    [Preserve(AllMembers = true)]

    class DateShortConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return string.Empty; }

            // A non-null value that is not a DateTime throws InvalidCastException here.
            DateTime? date = (DateTime)value;
            // A DateTime of Unspecified kind is treated as UTC by ToLocalTime.
            var dateLocal = date.Value.ToLocalTime();
            var shortDate = dateLocal.ToShortDateString();
            return $"{shortDate}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
