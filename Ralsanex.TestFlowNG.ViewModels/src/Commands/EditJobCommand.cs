/*
 * Base for commands that act on the single checked job in the job list. Availability requires
 * exactly one checked job and is refreshed whenever the jobs view model reports a new checked
 * count. LoadJob lets subclasses select and load that job under a progress display before acting.
 * The default Execute opens either a popup or a modal page chosen at construction.
 */
using System.ComponentModel;
using System.Linq;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public abstract class EditJobCommand: ExecutingDelegateCommand
    {
        /// <summary>
        /// When set, the popup target wins over the modal page in ExecuteInternal; when both are
        /// null, the default Execute does nothing.
        /// </summary>
        private readonly ApplicationStates.PopupPage? _popupToEdit;
        private readonly ApplicationStates.ModalPage? _pageToEdit;

        protected readonly JobsViewModel JobsViewModel;
        protected readonly TestFlowDialogService DialogService;
        protected readonly ApplicationStates _applicationStates;

        protected EditJobCommand(
            ApplicationStates applicationStates, JobsViewModel jobsViewModel, TestFlowDialogService dialogService, ApplicationStates.PopupPage popupToEdit, bool loadJob)
            : this(applicationStates, jobsViewModel, dialogService, popupToEdit, null, loadJob)
        {
        }

        protected EditJobCommand(
            ApplicationStates applicationStates, JobsViewModel jobsViewModel, TestFlowDialogService dialogService, ApplicationStates.ModalPage pageToEdit, bool loadJob = true)
            : this(applicationStates, jobsViewModel, dialogService, null, pageToEdit, loadJob)
        {
        }

        /// <summary>
        /// The loadJob argument goes to the base class, where it decides whether Execute runs off
        /// the UI thread; loading itself is done only by LoadJob.
        /// </summary>
        protected EditJobCommand(
            ApplicationStates applicationStates, JobsViewModel jobsViewModel, TestFlowDialogService dialogService, 
            ApplicationStates.PopupPage? popupToEdit = null, ApplicationStates.ModalPage? pageToEdit = null, bool loadJob = true)
            : base(loadJob)
        {
            _applicationStates = applicationStates;
            JobsViewModel = jobsViewModel;
            DialogService = dialogService;

            _pageToEdit = pageToEdit;
            _popupToEdit = popupToEdit;

            // Raising CanExecuteChanged on every checked-count change keeps bound controls in step
            // with the one-job rule.
            JobsViewModel.PropertyChanged += JobsViewModelOnPropertyChanged;
        }

        private void JobsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == JobsViewModel.PropertyCheckedCount)
                RaiseCanExecuteChanged();
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return IsJobCheckCountOk(JobsViewModel.CheckedCount);
        }

        /// <summary>
        /// Returns null without any UI when no job is checked. Otherwise it selects the job by
        /// GUID, loads it, and waits for the progress display to close before returning.
        /// </summary>
        protected JobViewModel LoadJob(object parameter)
        {
            var job = GetSelectedJob(parameter);
            if (job == null)
                return null;

            using (var cancellation = DialogService.DisplayProgress(ResourceTestFlowMobile.GENERAL_LOADING))
            {
                this.JobsViewModel.SetSelectedJob(job.JobGuid);
                JobsViewModel.LoadSelectedJob();
                cancellation.DisposeAndWait();
            }
            return job;
        }

        protected override void ExecuteInternal(object parameter)
        {
            if (_popupToEdit.HasValue)
            {
                _applicationStates.CurrentPopupPage = _popupToEdit.Value;
            }
            else if (_pageToEdit.HasValue && _pageToEdit.Value != ApplicationStates.ModalPage.None)
            {
                _applicationStates.PushModalPage(_pageToEdit.Value);
            }
        }

        /// <summary>
        /// Exactly one job: with zero or two checked jobs the command is disabled; subclasses may
        /// widen this.
        /// </summary>
        protected virtual bool IsJobCheckCountOk(int jobCheckCount)
        {
            return jobCheckCount == 1;
        }

        /// <summary>
        /// The parameter is ignored here; the first checked job is used, or null if none is
        /// checked.
        /// </summary>
        protected virtual JobViewModel GetSelectedJob(object parameter)
        {
            return this.JobsViewModel.GetCheckedJobs().FirstOrDefault();
        }
    }
}
