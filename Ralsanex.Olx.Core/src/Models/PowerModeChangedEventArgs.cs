using System;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// Provide event arguments for PowerModeChanged event.
    /// </summary>
    [Serializable]
    public class PowerModeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both fields are readonly, so an instance keeps the values it was constructed with and
        /// listeners cannot change them.
        /// </summary>
        private readonly PowerMode mode;
        private readonly bool systemIdle;

        /// <summary>
        /// Initializes a new instance of <see cref="PowerModeChangedEventArgs"/> class.
        /// </summary>
        /// <param name="mode">Specify power mode.</param>
        /// <param name="systemIdle">Indicates whether system is idle during the power mode.</param>
        public PowerModeChangedEventArgs(PowerMode mode, bool systemIdle)
        {
            this.mode = mode;
            this.systemIdle = systemIdle;
        }

        /// <summary>
        /// Gets an indication of power mode.
        /// </summary>
        public PowerMode Mode
        {
            get { return this.mode; }
        }

        /// <summary>
        /// Gets a value indicating whether system is idle during the power mode.
        /// </summary>
        public bool SystemIdle
        {
            get { return this.systemIdle; }
        }
    }
}
