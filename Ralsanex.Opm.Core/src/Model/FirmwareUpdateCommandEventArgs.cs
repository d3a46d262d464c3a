using System;

namespace Ralsanex.Opm.Core.Model
{
    /// <summary>
    /// base event arg for firmware update management client commands
    /// </summary>
    public sealed class FirmwareUpdateCommandEventArgs : EventArgs
    {
        /// <summary>client command that was sent</summary>
        public byte RequestCommandOpcode { get; set; }

        /// <summary>server response code (see FirmwareUpdateCommandResponseStatus)</summary>
        public byte ResponseStatus { get; set; }
    }
}
