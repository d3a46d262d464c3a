/*
 * Forwards to an inner command only after NumberOfTapsRequired taps arrive, each no more than
 * MaximumMillisecondsBetweenTaps after the previous one. CanExecute simply mirrors the inner
 * command.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public class MultiTapCommand : ICommand
    {
        private int _numberOfTaps;

        private DateTime _lastTapDateTime = DateTime.MinValue;
        public event EventHandler CanExecuteChanged;
        public int NumberOfTapsRequired { get; set; } = DefaultNumberOfTapsRequired;
        public int MaximumMillisecondsBetweenTaps { get; set; } = DefaultMaximumMillisecondsBetweenTaps;

        public const int DefaultNumberOfTapsRequired = 1;
        public const int DefaultMaximumMillisecondsBetweenTaps = 500;

        public ICommand Command { get; set; }

        public bool CanExecute(object parameter) => Command?.CanExecute(parameter) ?? false;

        public void Execute(object parameter)
        {
            // A gap strictly longer than the limit restarts the count. Because the reset time is
            // DateTime.MinValue, the first tap always restarts. Example with 3 taps required and a
            // 500 ms limit: taps at 0, 400 and 800 ms fire the command, while a tap 600 ms after
            // the previous one restarts the count at 1.
            if (DateTime.UtcNow - _lastTapDateTime > TimeSpan.FromMilliseconds(MaximumMillisecondsBetweenTaps))
            {
                _numberOfTaps = 0;
                _lastTapDateTime = DateTime.MinValue;
            }

            _numberOfTaps++;
            _lastTapDateTime = DateTime.UtcNow;

            if (_numberOfTaps >= NumberOfTapsRequired)
            {
                // Count and time reset after firing, so a fourth quick tap starts a new sequence.
                _numberOfTaps = 0;
                _lastTapDateTime = DateTime.MinValue;

                Command?.Execute(parameter);
            }
        }
    }
}
