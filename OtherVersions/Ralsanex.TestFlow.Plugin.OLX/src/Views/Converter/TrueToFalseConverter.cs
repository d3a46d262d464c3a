/*
 * Negates a boolean in both directions for Xamarin.Forms bindings, so ConvertBack restores what
 * Convert produced.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
	public class TrueToFalseConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The unboxing cast needs a boxed bool, so null or any other type throws instead of
			// giving a default.
			return (bool)(!(bool)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Returns the negated bool.
			return !(bool)value;
		}
	}
}
