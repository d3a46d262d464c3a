using Ralsanex.Opm.Core.Model;

namespace Ralsanex.Opm.Core.ModelEnum
{
    /// <summary>
    /// Firmware update states notified by the PX1 (the values of FirmwareUpdateStateCode).
    /// </summary>
    public enum FirmwareUpdateState : byte
    {
        Idle = FirmwareUpdateStateCode.FIRMWARE_STATE_IDLE,
        Initialized = FirmwareUpdateStateCode.FIRMWARE_STATE_SPACE_RESERVED,
        Transferred = FirmwareUpdateStateCode.FIRMWARE_STATE_DATA_TRANSFER_COMPLETED,
        Validated = FirmwareUpdateStateCode.FIRMWARE_STATE_VALIDATION_COMPLETED,
        Booting = FirmwareUpdateStateCode.FIRMWARE_STATE_UPDATING_FIRMWARE,
        Error = FirmwareUpdateStateCode.FIRMWARE_STATE_ERROR
    }
}
