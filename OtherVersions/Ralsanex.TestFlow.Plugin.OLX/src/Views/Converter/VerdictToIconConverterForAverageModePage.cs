/*
 * Maps a TestVerdict to the "Global" variants of the pass, fail and no-status icons, using the
 * same three-way split as the list-icon converter.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
	public  class VerdictToIconConverterForAverageModePage : IValueConverter
	{
		private const string passImageName = "ic_Pass_Global.png";
		private const string failImageName = "ic_Fail_Global.png";
		private const string NoStatusImageName = "ic_NoStatus_Global.png";

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var verdict = (TestVerdict)value;

			switch (verdict)
			{
				case TestVerdict.Pass:
					return passImageName;
				case TestVerdict.Fail:
					return failImageName;
				// Every verdict that is neither Pass nor Fail gets the no-status image.
				default:
					return NoStatusImageName;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
