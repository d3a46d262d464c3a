/*
 * UI dialog contract in which every Show method takes an owner IView. The file browser methods
 * return a string, HideInProgressMessageDialog takes no view, and MainForm holds the main view as
 * a read-write property.
 */
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.Olx.Core.Services
{
    public interface IUserDialogService
    {
        string GetSelectedFileInBrowser(IView view, string filter);

        string GetSaveFileInBrowser(IView view, string filter);

        void ShowMirrorPinView(IView view);

        void ShowEngineeringDialog(IView view);

        void ShowEngineeringLogDialog(IView view);

        void ShowValueEditionDialog(IView view, EditableValue editableValue);

        void ShowQuestionMessageDialog(IView view, QuestionMessageValue questionMessageValue);

        void ShowValueSelectionDialog(IView view, SelectableValue selectableValue);

        void ShowJobSyncMessageDialog(IView view);

        void ShowRestoreAllSettingActionMessageDialog(IView view);

        void ShowRestoreAllSettingsEraseDataActionMessageDialog(IView view);

        void ShowResetBatteryActionMessageDialog(IView view);

        void ShowDeletingMeasurementsMessageDialog(IView view);

        void HideInProgressMessageDialog();

        void ShowDateDialog(IView view);

        void ShowTimeDialog(IView view);

        IView MainForm
        {
            get; set;
        }

        /// <summary>
        /// Unlike the other dialogs, it also takes a passKey string, the same type as
        /// IBluetoothService.PassKey.
        /// </summary>
        void ShowUserConfirmationRequestDialog(IView ownerView, string passKey);
    }
}
