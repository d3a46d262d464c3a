/*
 * Marks the currently selected job as periodically completed after confirming the user may do so.
 * Only an operator of the job (OperatorA or OperatorB) passes the first check. The user then
 * confirms, and the category update runs under a progress indicator before the app returns to the
 * job list.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class CompleteJobCommand : ExecutingDelegateCommand
    {
        private readonly TestFlowDialogService dialogService;
        private readonly JobsViewModel jobsViewModel;
        private readonly ApplicationStates appState;
        private readonly IUserAuthentication authentication;

        public CompleteJobCommand(TestFlowDialogService testDialogService, JobsViewModel jobs, ApplicationStates state, IUserAuthentication userAuthentication)
            : base(true)
        {
            dialogService = testDialogService;
            jobsViewModel = jobs;
            appState = state;
            authentication = userAuthentication;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            var selectedjob = jobsViewModel.SelectedJob.Model;
            if (!IsAssignedToCurrentUser(selectedjob))
            {
                dialogService.ShowDialog(DialogMessage.CannotCompleteJob);
                return;
            }
            // Only a Cancel response stops here; any other response proceeds to completion.
            var response = dialogService.ShowDialogAndWait(DialogMessage.CompleteJob);

            if (response.Response == DialogResponse.Cancel)
            {
                return;
            }

            var progressHandle = dialogService.DisplayProgress(string.Empty);

            try 
            {
                // The category change, unchecking and navigation run in order, so a failure in the
                // update skips the later two steps.
                jobsViewModel.SelectedJob.JobManager.JobOperations.UpdateJobCategory(JobCategory.JobPeriodicallyCompleted);
                jobsViewModel.SelectedJob.IsChecked = false;
                appState.SetRootPage(ApplicationStates.Page.JobList);
                progressHandle.Dispose();
            } 
            catch (Exception)
            {
                // The progress handle is disposed on both paths, so it is gone before the error
                // dialog appears; any exception is reported as DeletedJobInUse.
                progressHandle.Dispose();
                dialogService.ShowDialog(DialogMessage.DeletedJobInUse);
            }


        }

        /// <summary>
        /// Either operator slot matching the logged-in user counts as assigned.
        /// </summary>
        private bool IsAssignedToCurrentUser(JobModel jobModel)
        {
            var loginuser = authentication.CurrentLoginUser;
            return loginuser.IsOperator(jobModel.OperatorA) || loginuser.IsOperator(jobModel.OperatorB);
        }
    }
}
