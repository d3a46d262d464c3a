using Ralsanex.Opm.Core.Model;

namespace Ralsanex.Opm.Core.ModelEnum
{
    /// <summary>
    /// Firmware update errors notified by the PX1 (the PX1 codes of FirmwareUpdateErrorCode).
    /// </summary>
    public enum FirmwareUpdateError : byte
    {
        NoError = FirmwareUpdateErrorCode.ERROR_CODE_SUCCESS,
        DownloadingFile = FirmwareUpdateErrorCode.ERROR_CODE_FAILURE,
        FileBiggerThanFreeSpace = 0x05,
        CRCMissMatch = FirmwareUpdateErrorCode.PX1_ERROR_CODE_BAD_CHECKSUM,
        Unknown = FirmwareUpdateErrorCode.PX1_ERROR_CODE_OTHER_ERROR
    }
}
