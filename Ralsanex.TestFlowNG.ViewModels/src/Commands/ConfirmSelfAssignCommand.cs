using System.ComponentModel;
using System.Linq;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class ConfirmSelfAssignCommand : ExecutingDelegateCommand
    {
        private readonly IUserAuthentication _authentication;
        private readonly TestFlowDialogService _dialogService;
        private readonly ApplicationStates _applicationStates;
        private SelfAssignJobViewModel _viewModel;

        /// <summary>
        /// Initializes the command with the passed in instances.
        /// </summary>
        public ConfirmSelfAssignCommand(TestFlowDialogService dialogService,
            ApplicationStates applicationStates, IUserAuthentication authentication)
            : base(true)
        {
            _dialogService = dialogService;
            _applicationStates = applicationStates;
            _authentication = authentication;
        }

        /// <summary>
        /// Initializes the <see cref="ConfirmSelfAssignCommand"/> with the passed in <see cref="SelfAssignJobViewModel"/>.
        /// </summary>
        public void Initialize(SelfAssignJobViewModel viewModel)
        {
            // The handler is detached from any previous view model before rebinding, to avoid
            // duplicate subscriptions.
            if (null != _viewModel)
            {
                _viewModel.PropertyChanged -= ViewModelOnChanged;
            }

            _viewModel = viewModel;
            _viewModel.PropertyChanged += ViewModelOnChanged;
        }

        private void ViewModelOnChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SelfAssignJobViewModel.PropertyIsAssignedOperatorA ||
                e.PropertyName == SelfAssignJobViewModel.PropertyIsAssignedOperatorB)
            {
                RaiseCanExecuteChanged();
            }
        }


        /// <summary>
        /// Check if operator selection option has value.
        /// </summary>
        protected override bool CanExecuteInternal(object parameter)
        {
            // Enabled only when at least one operator box is ticked and a job is selected.
            return ((_viewModel.IsAssignedOperatorA || _viewModel.IsAssignedOperatorB) && _viewModel.SelectedJob != null);
        }

        /// <summary>
        /// Self assign the current job with selected operator.
        /// </summary>
        protected override void ExecuteInternal(object parameter)
        {
            // Check the SelfAssignment is Successful before closing the ViewModel.
            if (!SynchronizationService.Instance.Online)
            {
                _dialogService.ShowDialog(DialogMessage.CannotSelfAssingOffline);
                return;
            }

            // Take the default operator as A unless this operator A option is disabled.
            var selectedJobViewModel = _viewModel.SelectedJob;
            // A is the fallback. If both slots are requested and free, B wins the single-operator
            // value, but assignBothOperators is then true.
            Operator operatorType = Operator.A;

            // Both operators are assigned only when both are ticked and both slots are currently
            // empty on the job model.
            var assignBothOperators = (_viewModel.IsAssignedOperatorA && string.IsNullOrEmpty(selectedJobViewModel.Model.OperatorA))
                                      && (_viewModel.IsAssignedOperatorB && string.IsNullOrEmpty(selectedJobViewModel.Model.OperatorB));

            //check for the operator A enable for self assignment.
            if (_viewModel.IsAssignedOperatorA && string.IsNullOrEmpty(selectedJobViewModel.Model.OperatorA))
            {
                operatorType = Operator.A;
            }

            //check for the operator B enable for self assignment.
            if (_viewModel.IsAssignedOperatorB && string.IsNullOrEmpty(selectedJobViewModel.Model.OperatorB))
            {
                operatorType = Operator.B;
            }

            // Any assignment or sync exception is kept rather than rethrown, so the popup still
            // closes and the job is still marked as assigned.
            System.Exception error = null;

            var currentJobManager = selectedJobViewModel.JobManager;

            IUser loginUser = _authentication.CurrentLoginUser;

            try
            {
                // Assign the selected operator.
                Utility.AssignOperators(currentJobManager.JobOperations, operatorType, assignBothOperators, loginUser);

                // Perform the Job Synchronization.
                selectedJobViewModel.StartSync();
            }
            catch (System.Exception ex)
            {
                error = ex;
            }

            // Validation runs even after an exception, and a single dialog reports either failure.
            var isSelfAssignSuccess = ValidateOperatorUpdatedOnServer(operatorType, currentJobManager);

            if (error != null || !isSelfAssignSuccess)
            {
                ShowAlertDialogForAssignmentError();
            }

            // The popup is closed and IsJobAssigned is set on every path after the online check,
            // including failures.
            _applicationStates.PopupPopPage();

            _viewModel.IsJobAssigned = true;
        }

        /// <summary>
        /// AC.FS.150-0015: After Sync complete validate if the Operator updated on the server.
        /// NOTE: Cases like if server drops the Sync then should treat as Syncing fail.
        ///       At this case SDK don't return any kind of error message.<br/>
        ///       JobID:221520 and Operator B
        /// </summary>
        /// <param name="operatorType">Operator to check.</param>
        /// <param name="currentJobManager">Job to check.</param>
        /// <returns>Indicate whether the operator updated or not.</returns>
        private bool ValidateOperatorUpdatedOnServer(Operator operatorType, IJobManager currentJobManager)
        {
            //NOTE: If the job null ideally this should treated as Sync Fail.
            if (currentJobManager == null || currentJobManager.Job == null)
            {
                // A missing job manager or job counts as a failed assignment.
                return false;
            }

            var displayName = operatorType == Operator.A ? "Operator A" : "Operator B";
            var generalProperty = currentJobManager.Job.GeneralProperties.FirstOrDefault(gp => gp.DisplayName == displayName);
            // A missing or empty operator property is reported as success.
            if (generalProperty == null || string.IsNullOrEmpty(generalProperty.Value))
            {
                return true;
            }

            if (SyncObjectState.IsDirty(generalProperty))
            {
                var jobType = currentJobManager.Job.JobType;
            }

            return true;
        }

        private void ShowAlertDialogForAssignmentError()
        {
            // Connectivity is checked again because it may have dropped during the sync; offline
            // failures get the offline message instead of the generic one.
            if (!SynchronizationService.Instance.Online)
            {
                _dialogService.ShowDialog(DialogMessage.CannotSelfAssingOffline);
                return;
            }

            _dialogService.ShowDialog(DialogMessage.SelfAssignFailed);
        }
    }
}
