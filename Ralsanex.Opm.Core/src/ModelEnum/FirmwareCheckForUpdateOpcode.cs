namespace Ralsanex.Opm.Core.ModelEnum
{
    /// <summary>
    /// Check-for-update opcodes sent by the PX1 (the values of Model.FirmwareCheckForUpdateOpcode).
    /// </summary>
    public enum FirmwareCheckForUpdateOpcode : byte
    {
        CheckForUpdate = Model.FirmwareCheckForUpdateOpcode.OPCODE_CHECK_FOR_UPDATE,
        UpdateMe = Model.FirmwareCheckForUpdateOpcode.OPCODE_UPDATE_ME
    }
}
