/*
 * Shows the job page's edit menu and routes the chosen item to another command. CanExecute needs
 * the base check to pass and a selected job to resolve from the parameter. The menu dialog is
 * shown and waited on synchronously, so execution moves off the UI thread. The response's
 * OtherResponse is compared with four menu constants, and the first match runs the matching
 * job-list command (report, complete, duplicate or delete) with the original parameter.
 */
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class EditJobPageToolbarItemCommand : EditJobCommand
    {
        private readonly TestFlowDialogService dialogService;
        private readonly CommandFactory commandFactory;

        /// <summary>
        /// The base is given the JobAttachments modal page, and the dialog service is also kept in
        /// a field here.
        /// </summary>
        public EditJobPageToolbarItemCommand(ApplicationStates applicationStates, JobsViewModel jobsViewModel, TestFlowDialogService testFlowDialogService, CommandFactory commandsFactory) : 
            base(applicationStates, jobsViewModel,testFlowDialogService, ApplicationStates.ModalPage.JobAttachments)
        {
            dialogService = testFlowDialogService;
            commandFactory = commandsFactory;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            if (!base.CanExecuteInternal(parameter))
            {
                return false;
            }
            // A null result from the base helper GetSelectedJob makes the command non-executable.
            if (GetSelectedJob(parameter)==null)
            {
                return false;
            }
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            Mvvm.TaskRunner.Current.RunNotOnUiThread(delegate
            {
                var editJobsMenuDialog = dialogService.GetDialogInfo(DialogMessage.EditJobPageMenu);
                var response = dialogService.ShowDialogAndWait(editJobsMenuDialog);
                // A response other than Other, or an OtherResponse that matches none of the four
                // constants, ends the delegate without running anything.
                if (response.Response == Mvvm.Dialog.DialogResponse.Other)
                {
                    if (response.OtherResponse == TestFlowDialogService.MenuGenerateReport)
                    {
                        commandFactory.Get<GenerateReportFromJobListCommand>().Execute(parameter);
                        return;
                    }
                    if (response.OtherResponse == TestFlowDialogService.MenuCompleteJob)
                    {
                        commandFactory.Get<CompleteJobFromJobListCommand>().Execute(parameter);
                        return;
                    }
                    if (response.OtherResponse == TestFlowDialogService.JobOperationDuplicate)
                    {
                        commandFactory.Get<DuplicateJobCommandFromJobList>().Execute(parameter);
                        return;
                    }
                    if (response.OtherResponse == TestFlowDialogService.JobOperationDelete)
                    {
                        commandFactory.Get<DeleteJobCommandFromJobList>().Execute(parameter);
                        return;
                    }
                }
            });
            
        }
    }
}
