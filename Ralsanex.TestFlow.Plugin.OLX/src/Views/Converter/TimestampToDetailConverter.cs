/*
 * Formats a DateTime as local short date, a comma, then a 12-hour time with an uppercased AM/PM
 * designator; null becomes an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
	public class TimestampToDetailConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return string.Empty;
			}

			var timestamp = (DateTime)value;
			// DateTime.ToLocalTime treats a value of Unspecified kind as UTC and leaves a Local
			// value unchanged.
			timestamp = timestamp.ToLocalTime();

			var shortDateString = timestamp.ToShortDateString();
			// Both parts use the current culture, not the culture argument. With en-US, a local
			// time of 14:05:09 becomes "02:05:09 PM".
			var timeString = timestamp.ToString("hh:mm:ss tt").ToUpper();

			return shortDateString + ", " + timeString;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
