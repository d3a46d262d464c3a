/*
 * Deletes the job passed as the command parameter after confirmation, off the UI thread. It checks
 * that this user may delete the job and unloads the selected job. It then deletes by GUID under a
 * progress display and returns to the job list. Each failure type maps to its own dialog.
 */
using System;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class DeleteJobCommand: ExecutingDelegateCommand 
    {
        private readonly TestFlowDialogService dialogService;
        private readonly JobsViewModel jobsViewModel;
        private readonly ApplicationStates applicationStates;        

        public DeleteJobCommand(TestFlowDialogService dialogService, JobsViewModel jobsViewModel, ApplicationStates applicationStates):base(true)
        {
            this.dialogService = dialogService;
            this.jobsViewModel = jobsViewModel;
            this.applicationStates = applicationStates;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return parameter is JobViewModel;
        }

        protected override void ExecuteInternal(object parameter)
        {
            var job = parameter as JobViewModel;
            if (job == null) return;

            var messageDialog = dialogService.GetDialogInfo(DialogMessage.DeleteJob);
            messageDialog.Message = string.Format(ResourceTestFlowMobile.GENERAL_INFO_MSG_DELETE, job.GetAbreviatedJobName());
            var resultdialog = dialogService.ShowDialogAndWait(messageDialog);
            // Only an explicit Cancel aborts; any other response continues to the delete.
            if (resultdialog.Response == DialogResponse.Cancel) return;

            // Stays null if a failure happens before the progress display opens, hence the null
            // check in each catch.
            IProgressHandle cancellation = null;
            try
            {
                if (!job.CanDelete())
                {
                    dialogService.ShowDialog(DialogMessage.CannotDeleteJobFromOtherUser);
                    return;
                }

                cancellation = dialogService.DisplayProgress(string.Empty);
                // The selected job is unloaded first, whichever job it is, before the delete by
                // GUID.
                jobsViewModel.UnloadSelectedJob();
                jobsViewModel.DeleteJob(job.JobGuid);
                // The progress display is closed before navigating to the job list.
                cancellation.Dispose();
                applicationStates.SetRootPage(ApplicationStates.Page.JobList);
            }
            catch (JobAlreadyInUseException)
            {
                // Each handler closes the progress display, if it was opened, before showing its
                // dialog.
                if (cancellation != null)
                    cancellation.Dispose();

                dialogService.ShowDialog(DialogMessage.CannotDeleteJobInUseTryAgain);
            }
            catch (System.IO.IOException)
            {
                // An IOException gets a different dialog from JobAlreadyInUseException.
                if (cancellation != null)
                    cancellation.Dispose();

                dialogService.ShowDialog(DialogMessage.CannotDeleteJobInUse);
            }
            catch (Exception)
            {
                // Any other exception type falls through to this handler, which must stay after
                // the specific ones.
                if (cancellation != null)
                    cancellation.Dispose();

                dialogService.ShowDialog(DialogMessage.DeletedJobInUse);
            }
        }
    }
}
