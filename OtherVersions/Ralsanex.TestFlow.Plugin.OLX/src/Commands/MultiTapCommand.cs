/*
 * Wraps another command and forwards Execute only after a set number of taps, each arriving within
 * a time window of the previous one. The tap count and last tap time persist between calls and
 * reset after each forward or after a gap that is too long.
 */
using System;
using System.Windows.Input;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public sealed class MultiTapCommand : ICommand
    {
        public const int DefaultNumberOfTapsRequired = 1;
        public const int DefaultMaximumMillisecondsBetweenTaps = 500;

        public event EventHandler CanExecuteChanged;

        public ICommand Command { get; set; }

        public int NumberOfTapsRequired { get; set; } = DefaultNumberOfTapsRequired;

        public int MaximumMillisecondsBetweenTaps { get; set; } = DefaultMaximumMillisecondsBetweenTaps;

        private int numberOfTaps;

        private DateTime lastTapDateTime = DateTime.MinValue;

        public bool CanExecute(object parameter)
        {
            // With no inner command the wrapper reports itself disabled.
            return Command?.CanExecute(parameter) ?? false;
        }

        public void Execute(object parameter)
        {
            // Example with two taps required and the 500 ms default: taps at 0 and 300 ms forward
            // the call; taps at 0 and 600 ms leave the count at 1 after the second tap. The first
            // tap always resets, because MinValue is far in the past.
            if ((DateTime.UtcNow - lastTapDateTime) > TimeSpan.FromMilliseconds(MaximumMillisecondsBetweenTaps))
            {
                numberOfTaps = 0;
                lastTapDateTime = DateTime.MinValue;
            }

            numberOfTaps++;

            lastTapDateTime = DateTime.UtcNow;

            if (numberOfTaps >= NumberOfTapsRequired)
            {
                numberOfTaps = 0;
                lastTapDateTime = DateTime.MinValue;

                Command?.Execute(parameter);
            }
        }
    }
}
