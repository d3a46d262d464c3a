/*
 * Maps a TestVerdict to a list-style status icon file name: pass, fail, or the no-status icon for
 * anything else.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
	public class VerdictToIconConverter : IValueConverter
	{
		private const string passImageName = "ic_Pass_List.png";
		private const string failImageName = "ic_Fail_List.png";
		private const string noStatusImageName = "ic_NoStatus_List.png";

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var verdict = (TestVerdict)value;

			switch (verdict)
			{
				case TestVerdict.Pass:
					return passImageName;
				case TestVerdict.Fail:
					return failImageName;
				// Any verdict beyond Pass and Fail, including values added to the enum later,
				// shows the no-status icon.
				default:
					return noStatusImageName;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
