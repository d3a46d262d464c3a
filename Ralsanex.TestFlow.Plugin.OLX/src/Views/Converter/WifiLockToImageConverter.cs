/*
 * Turns a WifiNetwork into a boolean that is true only on iOS when the network is secured.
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
            var hasPassword = false;

            // On other platforms the result stays false whatever the network. A non-WifiNetwork or
            // null value also yields false.
            if (Device.RuntimePlatform == Device.iOS)
            {
                hasPassword = (value as WifiNetwork)?.Secured ?? false;
            }

            return hasPassword;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
