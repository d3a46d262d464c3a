namespace Ralsanex.Opm.Core.ModelEnum
{
    /// <summary>
    /// Response status of a firmware update command (the values of Model.FirmwareUpdateCommandResponseStatus).
    /// </summary>
    public enum FirmwareUpdateCommandResponseStatus : byte
    {
        Success = Model.FirmwareUpdateCommandResponseStatus.RESPONSE_STATUS_SUCCESS,
        WrongState = Model.FirmwareUpdateCommandResponseStatus.RESPONSE_STATUS_OPCODE_NOT_SUPPORTED,
        InvalidParameter = Model.FirmwareUpdateCommandResponseStatus.RESPONSE_STATUS_INVALID_PARAMETER,
        WrongStateAbort = Model.FirmwareUpdateCommandResponseStatus.RESPONSE_STATUS_OPERATION_FAILED
    }
}
