/*
 * Decides whether the current user may take the given job and, if so, opens the self-assign popup.
 * ValidateAssignement runs its checks in order and reports the outcome through a callback. It
 * succeeds early when the user already holds the job and fails with a message when offline or when
 * no operator slot is free. An unassigned job can ask for confirmation first; otherwise the popup
 * opens. The callback is stored in onAssigned and called later, when SelfAssignJobViewModel
 * reports IsJobAssigned or IsJobAssignCancel. ExecuteInternal runs the checks without confirmation
 * and ignores the result.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using System;
using System.ComponentModel;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    class ValidateJobAssignmentCommand : ExecutingDelegateCommand
    {
        private readonly ApplicationStates applicationStates;
        private readonly TestFlowDialogService dialogService;
        private readonly SelfAssignJobViewModel selfAssignJobViewModel;
        private readonly IUserAuthentication authentication;

        /// <summary>
        /// Callback from the latest ValidateAssignement call that reached the popup; property
        /// changes are ignored while it is null.
        /// </summary>
        private Action<bool> onAssigned;

        public ValidateJobAssignmentCommand(TestFlowDialogService dialogService, ApplicationStates applicationStates, SelfAssignJobViewModel selfAssignJobViewModel, IUserAuthentication authentication)
            : base(true)
        {
            this.applicationStates = applicationStates;
            this.dialogService = dialogService;
            this.selfAssignJobViewModel = selfAssignJobViewModel;
            this.authentication = authentication;

            // Subscribed for the command's whole lifetime; the handler forwards popup results to
            // onAssigned.
            this.selfAssignJobViewModel.PropertyChanged += SelfAssignJobViewModelOnPropertyChanged;
        }

        private void SelfAssignJobViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (onAssigned == null) return;
            // Only a change to true triggers the callback: true when assigned, false when
            // cancelled.
            if (e.PropertyName == SelfAssignJobViewModel.PropertyIsJobAssigned)
            {
                if (selfAssignJobViewModel.IsJobAssigned)
                {
                    onAssigned(true);
                }
            }
            if (e.PropertyName == SelfAssignJobViewModel.PropertyIsJobAssignCancel)
            {
                if (selfAssignJobViewModel.IsJobAssignCancel)
                {
                    onAssigned(false);
                }
            }
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Open validate Assignment popup
        /// </summary>
        /// <param name="parameter"></param>
        protected override void ExecuteInternal(object parameter)
        {
            JobViewModel jobViewModel = parameter as JobViewModel;

            // Any exception from validation, including one caused by a parameter that is not a
            // JobViewModel, shows DeletedJobInUse and pops the popup page.
            try
            {
                ValidateAssignement(jobViewModel, assigned => { }, false);
            }
            catch (Exception)
            {
                TaskRunner.Current.RunNotOnUiThread(() =>
                {
                    dialogService.ShowDialogAndWait(DialogMessage.DeletedJobInUse);
                    applicationStates.PopupPopPage();
                });
            }
        }

        /// <summary>
        /// Example with displayConfirmMessage false, OperatorA the current user and OperatorB
        /// empty: the first check is skipped, the both-operators check fails, and if online
        /// CanAssignToSelf passes, so the popup opens. With displayConfirmMessage true, the same
        /// job returns true at once.
        /// </summary>
        public void ValidateAssignement(JobViewModel jobViewModel, Action<bool> onClose, bool displayConfirmMessage)
        {
            jobViewModel.Load();
            var jobModel = jobViewModel.Model;

            if (displayConfirmMessage && IsAssignedToCurrentUser(jobModel))
            {
                onClose(true);
                return;
            }

            if (IsBothJobsAssignedToCurrentUser(jobModel))
            {
                onClose(true);
                return;
            }

            if (!SynchronizationService.Instance.Online)
            {
                dialogService.ShowDialogAndWait(DialogMessage.CannotSelfAssingOffline);
                onClose(false);
                return;
            }

            if (!CanAssignToSelf(jobModel))
            {
                dialogService.ShowDialogAndWait(DialogMessage.CannotSelfAssingOperatorAlreadySelected);
                onClose(false);
                return;
            }

            if (displayConfirmMessage && IsUnassignJob(jobModel))
            {
                // Cancel stops here with false; any other response continues on to the popup.
                var resultDialogAssign = dialogService.ShowDialogAndWait(DialogMessage.SelfAssignQuestion);
                if (resultDialogAssign.Response == DialogResponse.Cancel)
                {
                    onClose(false);
                    return;
                }
            }

            // Stored before the popup opens so the property handler can report its outcome.
            onAssigned = onClose;

            selfAssignJobViewModel.Refresh(jobViewModel);
            applicationStates.CurrentPopupPage = ApplicationStates.PopupPage.SelfAssignJob;
        }

        private bool IsAssignedToCurrentUser(JobModel jobModel)
        {
            var currentUser = authentication.CurrentLoginUser;

            // Counts as assigned if the user matches either operator slot.
            return (currentUser.IsOperator(jobModel.OperatorA) || currentUser.IsOperator(jobModel.OperatorB));
        }

        private bool CanAssignToSelf(JobModel jobModel)
        {
            // At least one empty slot allows self-assignment.
            return string.IsNullOrEmpty(jobModel.OperatorA) || string.IsNullOrEmpty(jobModel.OperatorB);
        }

        private bool IsUnassignJob(JobModel jobModel)
        {
            return (string.IsNullOrEmpty(jobModel.OperatorA) && string.IsNullOrEmpty(jobModel.OperatorB));
        }

        private bool IsBothJobsAssignedToCurrentUser(JobModel jobModel)
        {
            var currentUser = authentication.CurrentLoginUser;
            return (currentUser.IsOperator(jobModel.OperatorA) && currentUser.IsOperator(jobModel.OperatorB));
        }
    }
}
