/*
 * Shows dialog content asynchronously, with a flag choosing whether the dialog is modal.
 */
using System.Threading.Tasks;
using Ralsanex.Mvvm.Dialog;

namespace Ralsanex.TestFlowNG.ViewModels.Dialog
{
    public interface IMessageService
    {
        Task ShowMessageAndWait(IDialogInfo dialogInfo, bool isModalDialog);
    }
}
