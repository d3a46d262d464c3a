using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Handle the Generate report display.
    /// </summary>
    public class GenerateReportCommand : ExecutingDelegateCommand
    {
        private readonly ApplicationStates appStates;
        private readonly TestFlowDialogService dialogService;

        /// <summary>
        /// Initializes the <see cref="GenerateReportCommand"/> with the passed in instances.
        /// </summary>
        public GenerateReportCommand(ApplicationStates appStates, TestFlowDialogService testFlowDialogService)
        {
            this.appStates = appStates;
            dialogService = testFlowDialogService;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            // Always enabled; connectivity is checked at execution time so the user gets an
            // explanatory dialog.
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            // Check the internet connection before presenting the page.
            if (!SynchronizationService.Instance.Online)
            {
                dialogService.ShowDialog(DialogMessage.OfflineReportError);
                return;
            }

            appStates.PushModalPage(ApplicationStates.ModalPage.BaseReportGeneration);
        }
    }
}
