namespace Ralsanex.Opm.Core.Model
{
    /// <summary>
    /// Error codes shared by the device and the client. Device codes start from 0x00 and client
    /// codes from 0x64, and 0xFE and 0xFF are the catch-all codes for each side. Success is 0x00
    /// here, unlike the response status codes, where 0x01 is success.
    /// </summary>
    public static class FirmwareUpdateErrorCode
    {
        // Command completed successfully
        public const byte ERROR_CODE_SUCCESS = 0x00;

        // Command execution has failed
        public const byte ERROR_CODE_FAILURE = 0x01;

        // Px1 not connected to WiFi
        public const byte PX1_ERROR_CODE_NO_WIFI_CONNECTION = 0x02;

        // Px1 low battery
        public const byte PX1_ERROR_CODE_LOW_BATTERY = 0x03;

        // Px1 bad checksum
        public const byte PX1_ERROR_CODE_BAD_CHECKSUM = 0x04;

        // Client network error
        public const byte CLIENT_ERROR_CODE_NETWORK_ERROR = 0x64;

        // Client checksum mismatch
        public const byte CLIENT_ERROR_CODE_BAD_CHECKSUM = 0x65;

        // Client server not reachable
        public const byte CLIENT_ERROR_CODE_SERVER_NOT_REACHABLE = 0x66;

        // Px1 other error
        public const byte PX1_ERROR_CODE_OTHER_ERROR = 0xFE;

        // Client other error
        public const byte CLIENT_ERROR_CODE_OTHER_ERROR = 0xFF;
    }
}
