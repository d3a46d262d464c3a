/*
 * Holds the probe chosen for connection and its connection state, and announces State changes.
 * IsConnected is true only in Connected, so Connecting counts as not connected.
 */
using Ralsanex.Fip.Models.Fip;
using Ralsanex.Mvvm;

namespace Ralsanex.Fip.ViewModels.Models
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// The probe in use and the state of its connection.
    /// </summary>
    public class ConnectionInfo : NotifierObject
    {
        public static readonly string PropertyState = nameof(State);

        private ConnectionState _state;

        public ConnectionState State
        {
            get { return _state; }
            set { ChangeProperty(PropertyState, value, ref _state); }
        }

        /// <summary>
        /// A plain property that raises no change; ConnectionService sets it before Connecting and
        /// clears it on disconnect.
        /// </summary>
        public FipDescriptor Fip { get; set; }

        public bool IsConnected
        {
            get { return State == ConnectionState.Connected; }
        }
    }
}
