/*
 * Turns a TestVerdict into localized display text from the Resources class. Pass and Fail use
 * their resource strings as stored.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
	public class VerdictToTextConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var verdict = (TestVerdict)value;

			switch (verdict)
			{
				case TestVerdict.Pass:
					return Resources.Resources.Pass;
				case TestVerdict.Fail:
					return Resources.Resources.Fail;
				default:
					// Only the unknown text is uppercased here; the Pass and Fail strings keep
					// their stored casing.
					return Resources.Resources.Unknown.ToUpper();
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
