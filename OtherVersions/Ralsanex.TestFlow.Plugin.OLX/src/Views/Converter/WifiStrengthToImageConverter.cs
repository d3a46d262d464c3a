/*
 * Maps a WifiNetwork's strength to a platform-specific signal-bar image file name. A value that is
 * not a WifiNetwork yields null. On other platforms the helper returns an empty string.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
	public class WifiStrengthToImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var network = value as WifiNetwork;
			if (network == null)
			{
				return null;
			}

			return GetImageFromSignalStrength(network);
		}

		private static string GetImageFromSignalStrength(WifiNetwork network)
		{
			var imageName = string.Empty;

			if (network == null)
			{
				return imageName;
			}

			if (Device.RuntimePlatform == Device.iOS)
			{
				// iOS uses three bar levels, so Excellent and VeryGood share the 3-bar image. The
				// lock is not part of these names because it is shown through the separate lock
				// converter.
				switch (network.Strength)
				{
					case WifiStrength.Excellent:
					case WifiStrength.VeryGood:
						imageName = "iOS-signal_wifi_3_bar.png";
						break;
					case WifiStrength.Good:
						imageName = "iOS-signal_wifi_2_bar.png";
						break;
					case WifiStrength.MoreNoise:
						imageName = "iOS-signal_wifi_0_bar.png";
						break;
					// Strengths not listed above, including any added later, show one bar.
					default:
						imageName = "iOS-signal_wifi_1_bar.png";
						break;
				}

				return imageName;
			}

			if (Device.RuntimePlatform == Device.Android)
			{
				// Android has four bar levels and picks a "_lock" variant when the network is
				// Secured. For example, a secured Good network gives
				// "baseline_signal_wifi_2_bar_lock.png".
				switch (network.Strength)
				{
					case WifiStrength.Excellent:
						imageName = network.Secured ? "baseline_signal_wifi_4_bar_lock.png" : "baseline_signal_wifi_4_bar.png";
						break;
					case WifiStrength.VeryGood:
						imageName = network.Secured ? "baseline_signal_wifi_3_bar_lock.png" : "baseline_signal_wifi_3_bar.png";
						break;
					case WifiStrength.Good:
						imageName = network.Secured ? "baseline_signal_wifi_2_bar_lock.png" : "baseline_signal_wifi_2_bar.png";
						break;
					// MoreNoise uses the 0-bar image with no lock variant, whether or not the
					// network is secured.
					case WifiStrength.MoreNoise:
						imageName = "baseline_signal_wifi_0_bar.png";
						break;
					default:
						imageName = network.Secured ? "baseline_signal_wifi_1_bar_lock.png" : "baseline_signal_wifi_1_bar.png";
						break;
				}
			}

			return imageName;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
