/*
 * Yields true only on iOS when the bound value is a WifiNetwork marked Secured, so a separate lock
 * indicator can be bound to it.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
	public class WifiLockToImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var isSecured = false;

			// Android always gets false because the Android strength images already carry the lock
			// in their file names.
			if (value != null && Device.RuntimePlatform == Device.iOS)
			{
				var network = value as WifiNetwork;
				isSecured = network?.Secured ?? false;
			}

			return isSecured;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
