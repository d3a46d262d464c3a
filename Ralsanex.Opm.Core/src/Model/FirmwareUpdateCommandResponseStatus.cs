namespace Ralsanex.Opm.Core.Model
{
    /// <summary>
    /// Status bytes carried in FirmwareUpdateCommandEventArgs.ResponseStatus. 0x00 is reserved, so
    /// it never means success.
    /// </summary>
    public static class FirmwareUpdateCommandResponseStatus
    {
        // RFU 
        public const byte RESPONSE_STATUS_RFFU = 0x00;

        /// <summary>
        /// Command executed successfully
        /// </summary>
        public const byte RESPONSE_STATUS_SUCCESS = 0x01;

        /// <summary>
        /// Command not supported with requested Op Code
        /// </summary>
        public const byte RESPONSE_STATUS_OPCODE_NOT_SUPPORTED = 0x02;

        /// <summary>
        /// One of many parameters in the command has an invalid value
        /// </summary>
        public const byte RESPONSE_STATUS_INVALID_PARAMETER = 0x03;

        /// <summary>
        /// The requested operation failed
        /// </summary>
        public const byte RESPONSE_STATUS_OPERATION_FAILED = 0x04;
    }
}
