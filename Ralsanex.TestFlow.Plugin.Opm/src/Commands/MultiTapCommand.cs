using System;
using System.Windows.Input;

namespace Ralsanex.TestFlow.Plugin.Opm.Commands
{
    /// <summary>
    /// Command type allowing to execute an inner command if the command is manually tapped multiple times (say 5)
    /// within a pre-defined duration (say 500 milliseconds).
    /// </summary>
    /// <example>
    /// This code snippet shows how the MultiTapCommand can be used to hide the content of a Frame container.
    /// This command is bound to all the children of the Frame (using taps gesture recognizer) so that users
    /// can hide the content of the Frame by tapping 5 times within 500 milliseconds.
    /// <code>
    /// <Frame BackgroundColor="Steel">
    ///     <Frame.Triggers>
    ///         <DataTrigger TargetType="Frame" Binding="{Binding IsContentHidden}" Value="True">
    ///             <Setter Property="IsVisible" Value="False"/>
    ///         </DataTrigger>
    ///     </Frame.Triggers>
    ///     <Frame.GestureRecognizers>
    ///         <TapGestureRecognizer Command="{Binding HideFrameContentCommand}" NumberOfTapsRequired="5"/>
    ///     </Frame.GestureRecognizers>
    ///     <Label Text="Tap 5 times in this Label to hide the Frame content">
    ///         <Label.GestureRecognizers>
    ///             <TapGestureRecognizer Command="{Binding HideFrameContentCommand}" NumberOfTapsRequired="5"/>
    ///         </Label.GestureRecognizers>
    ///     </Label>
    /// </Frame>
    /// </code>
    /// </example>
    public sealed class MultiTapCommand : ICommand
    {
        /// <summary>
        /// With the default of one tap, every Execute call runs the inner command right away.
        /// </summary>
        internal const int DEFAULT_NUMBER_OF_TAPS_REQUIRED = 1;
        internal const int DEFAULT_MAXIMUM_MILLISECONDS_BETWEEN_TAPS = 500;

        /// <summary>
        /// MinValue makes the first tap always exceed the gap and start a fresh sequence.
        /// </summary>
        private DateTime lastTapDateTime = DateTime.MinValue;
        private int numberOfTaps;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Command that shall be executed if and when the actual taps requirements are fulfilled.
        /// </summary>
        internal ICommand Command { get; set; }

        /// <summary>
        /// Gets or sets the number of taps required to manually force the execution of the command.
        /// Defaulted to DEFAULT_NUMBER_OF_TAPS_REQUIRED if not explicitly set.
        /// </summary>
        internal int NumberOfTapsRequired { get; set; } = DEFAULT_NUMBER_OF_TAPS_REQUIRED;

        /// <summary>
        /// Gets or sets the maximum number of milliseconds duration allowed between each tap to force the command
        /// to be executed. If the delay between two consecutive taps is greater than the maximum allowed, a new
        /// tap sequence starts. It is then necessary to tap the expected number of occurrences again within this delay.
        /// Defaulted to DEFAULT_MAXIMUM_MILLISECONDS_BETWEEN_TAPS if not explicitly set.
        /// </summary>
        internal int MaximumMillisecondsBetweenTaps { get; set; } = DEFAULT_MAXIMUM_MILLISECONDS_BETWEEN_TAPS;

        /// <summary>
        /// Checks whether an instance can be executed or not.
        /// </summary>
        /// <param name="parameter">Execute command parameter.</param>
        /// <returns>True if the inner command can be executed, False otherwise.</returns>
        public bool CanExecute(object parameter)
        {
            // With no inner command the bound control is disabled, because the result is false.
            return this.Command?.CanExecute(parameter) ?? false;
        }

        /// <summary>
        /// Executes the command if the associated tap requirements are respected.
        /// </summary>
        /// <param name="parameter">Execute command parameter.</param>
        public void Execute(object parameter)
        {
            // Start a new tap sequence if the delay since the previous tap exceeds the maximum allowed.
            if (DateTime.UtcNow - this.lastTapDateTime > TimeSpan.FromMilliseconds(this.MaximumMillisecondsBetweenTaps))
            {
                // Example: with 5 taps required and a 500 ms limit, a 600 ms pause resets the
                // count, and the next tap counts as tap 1.
                this.numberOfTaps = 0;
                this.lastTapDateTime = DateTime.MinValue;
            }

            // Monitor the number of taps that occur as a part of the current tape sequence
            this.numberOfTaps += 1;
            // The gap is measured from the previous tap, not from the start of the sequence, so 5
            // taps spaced 400 ms apart still trigger.
            this.lastTapDateTime = DateTime.UtcNow;

            // The state is reset before the inner command runs, so a reentrant Execute starts a
            // new sequence.
            if (this.numberOfTaps >= NumberOfTapsRequired)
            {
                // If enough taps have occurred to allow the execution of the inner command, reset any status about the
                // current tap sequence so that a new sequence can start in case a new grouped tap event occurs in the future.
                this.numberOfTaps = 0;
                this.lastTapDateTime = DateTime.MinValue;

                // Taps requirements are fulfilled, execute the inner command.
                Command?.Execute(parameter);
            }
        }
    }
}
