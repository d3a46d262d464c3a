namespace Ralsanex.Opm.Core.Model
{
    /// <summary>
    /// Device firmware update states, carried as a byte in FirmwareUpdateStateEventArgs. They run
    /// in order from idle to completed, with 0x09 for error.
    /// </summary>
    public static class FirmwareUpdateStateCode
    {
        // Idle 
        public const byte FIRMWARE_STATE_IDLE = 0x00;

        // Reserving space for firmware in the firmware buffer
        public const byte FIRMWARE_STATE_RESERVING_SPACE = 0x01;

        // Space reservation completed
        public const byte FIRMWARE_STATE_SPACE_RESERVED = 0x02;

        // Receiving new firmware data
        public const byte FIRMWARE_STATE_RECEIVING_DATA = 0x03;

        // Data transfer completed
        public const byte FIRMWARE_STATE_DATA_TRANSFER_COMPLETED = 0x04;

        // Validating firmware data
        public const byte FIRMWARE_STATE_VALIDATING = 0x05;

        // Firmware data validation complete
        public const byte FIRMWARE_STATE_VALIDATION_COMPLETED = 0x06;

        // Updating firmware
        public const byte FIRMWARE_STATE_UPDATING_FIRMWARE = 0x07;

        // Firmware update completed
        public const byte FIRMWARE_STATE_UPDATE_COMPLETED = 0x08;

        // Error
        public const byte FIRMWARE_STATE_ERROR = 0x09;
    }
}
