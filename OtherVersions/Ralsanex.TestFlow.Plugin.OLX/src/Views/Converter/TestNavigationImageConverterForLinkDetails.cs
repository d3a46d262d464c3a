/*
 * Picks a left or right black arrow image name from a bool enabled flag, using the converter
 * parameter to choose the side.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
	public class TestNavigationImageConverterForLinkDetails : IValueConverter
	{
		private const string arrowRightBlackImageName = "ArrowRightBlack.png";
		private const string arrowLeftBlackImageName = "ArrowLeftBlack.png";

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var isEnable = (bool)value;
			if (parameter == null)
				return string.Empty;

			// Only "Right" and "Left" produce an image, and only when the flag is true. For
			// example, "Right" with true gives the right arrow, while "Right" with false reaches
			// the break and falls through to the empty string below.
			switch (parameter.ToString())
			{
				case "Right":
					if (isEnable)
						return arrowRightBlackImageName;
					break;

				case "Left":
					if (!isEnable)
						return string.Empty;
					return arrowLeftBlackImageName;

				default:
					return string.Empty;
			}

			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
