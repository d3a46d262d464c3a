/*
 * Maps a TestVerdict to a hex colour string. A converter parameter equal to
 * "VerdictColorBlackForPass" turns Pass and unknown verdicts black. Fail always stays red.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
	public class VerdictToColorConverter : IValueConverter
	{
		private const string passColor = "#00c800";
		private const string failColor = "#c80000";
		private const string blackColor = "#212528";
		private const string unknownColor = "#d2d2d2";
		private const string verdictColorBlackForPass = "VerdictColorBlackForPass";

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var verdict = (TestVerdict)value;

			// Requires a non-null parameter, since ToString is called on it before any verdict
			// check.
			var parameterString = parameter.ToString();

			switch (verdict)
			{
				case TestVerdict.Pass:
					if (parameterString == verdictColorBlackForPass)
						return blackColor;
					return passColor;
				case TestVerdict.Fail:
					return failColor;
				// Every verdict other than Pass or Fail lands here and is shown grey, or black
				// under the same parameter as Pass.
				default:
					if (parameterString == verdictColorBlackForPass)
						return blackColor;
					return unknownColor;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
