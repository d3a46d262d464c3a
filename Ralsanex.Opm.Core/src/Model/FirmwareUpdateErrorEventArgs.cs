using System;

namespace Ralsanex.Opm.Core.Model
{
    /// <summary>
    /// Event Args for firmware update errors
    /// </summary>
    public sealed class FirmwareUpdateErrorEventArgs : EventArgs
    {
        /// <summary>
        /// client command opcode that caused the error
        /// </summary>
        public byte CommandOpcode { get; set; }

        /// <summary>
        /// error code (see FirmwareUpdateErrorCode)
        /// </summary>
        public byte ErrorCode { get; set; }
    }
}
