/*
 * Uppercases non-empty button text on iOS and passes it through unchanged on other platforms; null
 * or empty text becomes an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
	public class TextCaseConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var buttonText = (string)value;
			if (string.IsNullOrEmpty(buttonText))
			{
				return string.Empty;
			}
			// ToUpper uses the current culture, not the culture argument passed to Convert.
			return Device.RuntimePlatform == Device.iOS ? buttonText.ToUpper() : buttonText;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
