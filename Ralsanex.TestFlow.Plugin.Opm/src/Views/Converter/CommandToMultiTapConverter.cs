/*
 * Wraps the bound ICommand in a MultiTapCommand that carries this converter's tap count and
 * maximum gap between taps, so a binding yields that object in place of the plain command.
 * ConvertBack is not supported.
 */
using Ralsanex.TestFlow.Plugin.Opm.Commands;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    [Preserve(AllMembers = true)]
    public class CommandToMultiTapConverter : IValueConverter
    {
        /// <summary>
        /// Defaults to a single tap, which is copied into each MultiTapCommand built by Convert.
        /// </summary>
        public int NumberOfTapsRequired { get; set; } = 1;

        public int MaximumMillisecondsBetweenTaps { get; set; } = 500;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new MultiTapCommand
            {
                Command = value as System.Windows.Input.ICommand,

                NumberOfTapsRequired = NumberOfTapsRequired,

                MaximumMillisecondsBetweenTaps = MaximumMillisecondsBetweenTaps
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
