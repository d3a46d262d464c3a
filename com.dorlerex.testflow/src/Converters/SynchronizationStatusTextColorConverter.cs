/*
 * Turns a bound SynchronizationStatusViewModel into the text color of its status message, for
 * one-way bindings only.
 */
using System;
using System.Globalization;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    /// <summary>
    /// Last synchronization message in red after a failure, gray otherwise.
    /// </summary>
    public class SynchronizationStatusTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any other type of value gives DarkGray, not an error.
            return value is SynchronizationStatusViewModel status && status.IsExceptionOccured ? Color.Red : Color.DarkGray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Two-way bindings through this converter throw here.
            throw new NotSupportedException();
        }
    }
}
