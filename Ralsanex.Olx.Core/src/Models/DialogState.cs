/*
 * Tracks which dialogs are loaded, as bit flags.
 */
using System;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// Each member other than None is a distinct power of two, so several dialogs can be open at
    /// once, e.g. OpenFile | QuestionMessage = 68; IAppStateService adds and removes single flags
    /// through AddLoadedDialog and RemoveLoadedDialog.
    /// </summary>
    [Flags]
    public enum DialogState
    {
        None                                    = 0,
        Engineering                             = 1,
        EngineeringLog                          = 2,
        OpenFile                                = 4,
        ValueEdition                            = 8,
        SaveFile                                = 16,
        JobSyncMessage                          = 32,
        QuestionMessage                         = 64,
        RestoreAllSettingsActionMessage         = 128,
        RestoreAllSettingsEraseDataActionMessage= 256,
        ResetBatteryActionMessage               = 512,
        DeletingMeasurements                    = 1024,
        ServerSelection                         = 2048,
        UserConfirmationRequest                 = 4096
    }
}
