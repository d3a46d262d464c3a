namespace Ralsanex.Opm.Core.Model
{
    /// <summary>
    /// Opcodes for firmware transfer commands; 0x20 marks a response. These values are on the wire,
    /// so they must not be renumbered.
    /// </summary>
    public static class FirmwareUpdateCommandOpcode
    {
        // RFU 
        public const byte OPCODE_RFFU = 0x00;

        // Push new firmware data
        public const byte OPCODE_PUSH_NEW_FIRMWARE_DATA = 0x01;

        // Validate 
        public const byte OPCODE_VALIDATE_FIRMWARE_DATA = 0x02;

        // Update
        public const byte OPCODE_UPDATE_FIRMWARE_DATA = 0x03;

        // Reserve firmware buffer space
        public const byte OPCODE_RESERVE_FIRMWARE_SPACE = 0x04;

        // Reset firmware data (clear buffer)
        public const byte OPCODE_RESET_FIRMWARE_DATA = 0x05;

        // response
        public const byte OPCODE_RESPONSE_CODE = 0x20;
    }
}
