/*
 * Turns a TestVerdict into a small link icon file name, but only when a converter parameter is
 * supplied.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
	public class SubElementLinkIconConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var verdict = (TestVerdict)value;
			var iconOnfoldOff = string.Empty;

			// Without a parameter no icon name is built, whatever the verdict.
			if (parameter == null)
			{
				return iconOnfoldOff;
			}

			// The name is built as a prefix plus a verdict suffix, so Pass with any non-null
			// parameter gives "SmallElementLinkPass.png".
			iconOnfoldOff = "Small";
			switch (verdict)
			{
				case TestVerdict.Pass:
					iconOnfoldOff += "ElementLinkPass.png";
					break;
				case TestVerdict.Fail:
					iconOnfoldOff += "ElementLinkFail.png";
					break;
			}
			return iconOnfoldOff;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
