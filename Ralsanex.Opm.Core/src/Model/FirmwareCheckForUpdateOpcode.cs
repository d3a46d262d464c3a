/*
 * Byte opcodes for firmware check-for-update exchanges;
 * CheckForUpdateEventArgs.FirmwareCheckForUpdateOpcode carries one of these values.
 */
namespace Ralsanex.Opm.Core.Model
{
    /// <summary>
    /// Plain byte constants, so they fit byte properties directly without casts.
    /// </summary>
    public static class FirmwareCheckForUpdateOpcode
    {
        // RFU 
        public const byte OPCODE_NONE = 0x00;

        // Check for update
        public const byte OPCODE_CHECK_FOR_UPDATE = 0x01;

        // Update
        public const byte OPCODE_UPDATE_ME = 0x02;

        // Cancel
        public const byte OPCODE_CANCEL_UPDATE = 0x03;

        // response
        public const byte OPCODE_RESPONSE_CODE = 0x20;
    }
}
