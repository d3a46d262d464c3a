/*
 * Gives the firmware update command opcodes byte-typed names. Each member takes the value of a
 * FirmwareUpdateCommandOpcode constant, so a command and its opcode byte convert into each other
 * by a cast.
 */
using Ralsanex.Opm.Core.Model;

namespace Ralsanex.Opm.Core.ModelEnum
{
    /// <summary>
    /// Firmware update command opcodes (the values of FirmwareUpdateCommandOpcode).
    /// </summary>
    public enum FirmwareUpdateCommand : byte
    {
        StartTransfer = FirmwareUpdateCommandOpcode.OPCODE_PUSH_NEW_FIRMWARE_DATA,
        ValidatePackage = FirmwareUpdateCommandOpcode.OPCODE_VALIDATE_FIRMWARE_DATA,
        UpdateData = FirmwareUpdateCommandOpcode.OPCODE_UPDATE_FIRMWARE_DATA,
        AbortData = FirmwareUpdateCommandOpcode.OPCODE_RESET_FIRMWARE_DATA
    }
}
