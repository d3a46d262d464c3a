/*
 * Wraps a bound command in a new MultiTapCommand on every conversion, copying this converter's tap
 * count (default 1) and gap between taps (default 500 ms).
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class CommandToMultiTapConverter : IValueConverter
    {
        public int NumberOfTapsRequired
        {
            get;
            set;
        } = 1;

        public int MaximumMillisecondsBetweenTaps
        {
            get;
            set;
        } = 500;

        public Object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            #region MultiTapCommand - Class Handling - Similar Class to ApplyTemplate

            // A value that is not an ICommand leaves Command null rather than throwing. The tap
            // settings are read at each call, so later changes affect only later conversions.
            return new Commands.MultiTapCommand
            {
                Command = value as System.Windows.Input.ICommand,
                NumberOfTapsRequired = this.NumberOfTapsRequired,
                MaximumMillisecondsBetweenTaps = this.MaximumMillisecondsBetweenTaps
            };

            #endregion
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
