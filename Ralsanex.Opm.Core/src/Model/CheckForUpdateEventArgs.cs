using System;

namespace Ralsanex.Opm.Core.Model
{
    /// <summary>
    /// event args for firmware check for update commands
    /// </summary>
    public sealed class CheckForUpdateEventArgs : EventArgs
    {
        /// <summary>server response opCode</summary>
        public byte FirmwareCheckForUpdateOpcode { get; set; }
    }
}
