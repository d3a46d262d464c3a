/*
 * Hides Unit.None by mapping it to an empty string and returns every other unit value itself, not
 * converted to a string.
 */
using System;
using System.Globalization;
using Ralsanex.Kernos;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
	public class UnitToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var unit = (Unit)value;
			if (unit == Unit.None)
			{
				return string.Empty;
			}

			return unit;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
