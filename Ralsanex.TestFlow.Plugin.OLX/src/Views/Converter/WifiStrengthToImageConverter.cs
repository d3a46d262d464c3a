/*
 * Picks a Wi-Fi signal image name for a WifiNetwork, using each platform's own image set. Convert
 * returns null for a value that is not a WifiNetwork. Otherwise the helper branches on the runtime
 * platform and then on the network's WifiStrength. iOS images ignore the secured flag. Android
 * images add a lock variant for secured networks, except at Weak strength.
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
            // Null and any other type of object give null rather than an image name.
            if (!(value is WifiNetwork network))
            {
                return null;
            }

            return GetImageFromSignalStrength(network);
        }

        private static string GetImageFromSignalStrength(WifiNetwork network)
        {
            string image = string.Empty;

            if (network == null)
            {
                return image;
            }

            // On iOS, Excellent and Fair share the three-bar image, Good gets two bars, Weak gets
            // zero bars, and any other strength value gets one bar.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (WifiStrength.Excellent == network.Strength
                    || WifiStrength.Fair == network.Strength)
                    image = "iOS-signal_wifi_3_bar.png";
                else if (WifiStrength.Good == network.Strength)
                    image = "iOS-signal_wifi_2_bar.png";
                else if (WifiStrength.Weak == network.Strength)
                    image = "iOS-signal_wifi_0_bar.png";
                else
                    image = "iOS-signal_wifi_1_bar.png";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                // On Android, Excellent maps to four bars, Fair to three, Good to two and Weak to
                // zero. Any other strength value maps to one bar.
                if (WifiStrength.Excellent == network.Strength)
                {
                    if (network.Secured)
                        image = "baseline_signal_wifi_4_bar_lock.png";
                    else
                        image = "baseline_signal_wifi_4_bar.png";
                }

                else if (WifiStrength.Fair == network.Strength)
                {
                    if (network.Secured)
                        image = "baseline_signal_wifi_3_bar_lock.png";
                    else
                        image = "baseline_signal_wifi_3_bar.png";
                }

                else if (WifiStrength.Good == network.Strength)
                {
                    if (network.Secured)
                        image = "baseline_signal_wifi_2_bar_lock.png";
                    else
                        image = "baseline_signal_wifi_2_bar.png";
                }

                else if (WifiStrength.Weak == network.Strength)
                {
                    // Weak has a single image, so a secured network at this strength shows no
                    // lock.
                    image = "baseline_signal_wifi_0_bar.png";
                }

                else
                {
                    if (network.Secured)
                        image = "baseline_signal_wifi_1_bar_lock.png";
                    else
                        image = "baseline_signal_wifi_1_bar.png";
                }
            }

            // Platforms other than iOS and Android keep the empty string.
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
