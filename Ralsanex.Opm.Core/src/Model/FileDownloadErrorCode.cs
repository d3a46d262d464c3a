namespace Ralsanex.Opm.Core.Model
{
    /// <summary>
    /// Client error codes of a firmware file download, sent to the PX1 (the client codes of FirmwareUpdateErrorCode).
    /// </summary>
    public enum FileDownloadErrorCode : byte
    {
        NoError = FirmwareUpdateErrorCode.ERROR_CODE_SUCCESS,
        SocketError = FirmwareUpdateErrorCode.CLIENT_ERROR_CODE_NETWORK_ERROR,
        FileSystemError = FirmwareUpdateErrorCode.CLIENT_ERROR_CODE_BAD_CHECKSUM,
        VersionRequestError = FirmwareUpdateErrorCode.CLIENT_ERROR_CODE_SERVER_NOT_REACHABLE,
        UnknownError = FirmwareUpdateErrorCode.CLIENT_ERROR_CODE_OTHER_ERROR
    }
}
