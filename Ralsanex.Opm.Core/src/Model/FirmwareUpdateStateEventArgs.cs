using System;

namespace Ralsanex.Opm.Core.Model
{   
    /// <summary>
    /// Px1 firmware update state event args
    /// </summary>
    public sealed class FirmwareUpdateStateEventArgs : EventArgs
    {
        /// <summary>
        /// Px1 firmware update state (see FirmwareUpdateStateCode)
        /// </summary>
        public byte FirmwareUpdateState;
    }
}
