using System;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// Event arguments wrapping the state of the Wi-Fi radio
    /// </summary>
    public class WlanStateEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WlanStateEventArgs" /> class.
        /// </summary>
        /// <param name="state">The state of the WLAN on/off.</param>
        public WlanStateEventArgs(WlanState state)
        {
            // State is read-only after construction.
            State = state;
        }

        /// <summary>
        /// Gets a value indicating whether the WLAN is On or Off
        /// </summary>
        public WlanState State { get; }
    }
}
