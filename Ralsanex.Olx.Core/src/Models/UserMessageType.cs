/*
 * Kinds of message shown to the user, from errors such as FileNotFound or NotEnoughSpace to
 * prompts such as ActionAskRestartApplication. None is 0 and the rest are numbered implicitly in
 * declaration order, so reordering the members changes their numeric values.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum UserMessageType
    {
        None,
        AccessDenied,
        CorruptedFileDetected,
        Error,
        Information,
        InstrumentBusy,
        FileCannotBeSaved,
        FileNameTooLong,
        FileNotFound,
        FolderAccessDenied,
        LiveFiberError,
        ModuleNotFound,
        NetworkLocationNotReached,
        NotEnoughSpace,
        PassTestOverride,
        PathCouldNotBeFound,
        Warning,
        RestoreDefaultSettings,
        UnknownFileType,
        ActionAskRestartApplication,
        Branch,
        BatteryInfo,
        BatteryTooLowToUpdate,
        SSLException,
        UnexpectedSoftwareUpdateException,
        NoWifi,
        NotAuthorizedWhileBusy
    }
}
