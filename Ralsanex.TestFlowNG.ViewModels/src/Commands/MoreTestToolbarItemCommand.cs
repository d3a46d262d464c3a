/*
 * Shows the test page's toolbar menu and forwards the choice to a test-list command. It is always
 * executable. The menu is shown and waited on off the UI thread. If the response is Other, its
 * OtherResponse selects report generation, job completion, job comment editing or job attachment
 * viewing, checked in that order.
 */
using Ralsanex.TestFlowNG.ViewModels.Dialog;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class MoreTestToolbarItemCommand : ExecutingDelegateCommand
    {
        private readonly TestFlowDialogService dialogService;
        private readonly CommandFactory commandFactory;
        private readonly ApplicationStates appState;

        public MoreTestToolbarItemCommand(TestFlowDialogService dialogService, CommandFactory commandFactory, ApplicationStates state)
        {
            this.dialogService = dialogService;
            this.commandFactory = commandFactory;
            appState = state;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            Mvvm.TaskRunner.Current.RunNotOnUiThread(delegate
            {
                var testPageMenuDialog = dialogService.GetDialogInfo(DialogMessage.TestPageMenu);
                var response = dialogService.ShowDialogAndWait(testPageMenuDialog);

                // Any other response, or an OtherResponse matching none of the options, ends the
                // delegate with no action.
                if (response.Response == Mvvm.Dialog.DialogResponse.Other)
                {
                    if (response.OtherResponse == TestFlowDialogService.MenuGenerateReport)
                    {
                        // The report and completion commands receive the incoming parameter.
                        commandFactory.Get<GenerateReportFromTestListCommand>().Execute(parameter);
                        return;
                    }
                    else if (response.OtherResponse == TestFlowDialogService.MenuCompleteJob)
                    {
                        commandFactory.Get<CompleteJobFromTestListCommand>().Execute(parameter);
                        return;
                    }
                    else if (response.OtherResponse == TestFlowDialogService.JobOperationComment)
                    {
                        // The comment and attachment commands receive this menu command as their
                        // parameter; the comment command shown here ignores its parameter and
                        // reads the selected job instead.
                        commandFactory.Get<EditJobCommentFromTestListCommand>().Execute(this);
                        return;
                    }
                    else if (response.OtherResponse == TestFlowDialogService.JobOperationAttachment)
                    {
                        commandFactory.Get<ViewJobAttachmentFromTestListCommand>().Execute(this);
                        return;
                    }
                }
            });
        }
    }
}
