/*
 * Backs the duplicate-job popup. On construction it takes the jobs list's selected job, builds a
 * shortened label and a prefilled editable name from its trimmed name, and wires a duplicate
 * command (initialized with this instance) and a close command. CloneJob copies the selected job
 * under the requested name and passes the new job's identifier back to the jobs list view model.
 * If any step of construction throws, a deleted-job dialog is shown off the UI thread and the
 * popup is then closed.
 */
using System;
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Jobs
{
    public class DuplicateJobViewModel : BaseViewModel
    {
        /// <summary>
        /// Property name raised through ChangeProperty whenever DuplicateJobName is set, so
        /// bindings to that name refresh.
        /// </summary>
        public static readonly string PropertyDuplicateJobName = "DuplicateJobName";

        private readonly JobsViewModel _jobsViewModel;

        private readonly JobViewModel _selectedJob;

        private string _duplicateJobName;

        public string DisplayJobName { get; private set; }

        public string DuplicateJobName
        {
            get { return _duplicateJobName; }
            set { ChangeProperty(PropertyDuplicateJobName, value, ref _duplicateJobName); }
        }

        public ICommand OnDuplicate { get; private set; }
        public ICommand OnClosed { get; private set; }

        public DuplicateJobViewModel(
            JobsViewModel jobsViewModel,
            CommandFactory commandFactory,
            TestFlowDialogService dialogService)
        {
            try
            {
                // Set first so the name is empty rather than null if a later step throws.
                DuplicateJobName = string.Empty;

                // The command receives this view model through Initialize before it is exposed as
                // OnDuplicate.
                var onDuplicate = commandFactory.Get<CloseDuplicateJobCommand>();
                onDuplicate.Initialize(this);
                OnDuplicate = onDuplicate;

                OnClosed = commandFactory.Get<PopPopupPageCommand>();

                _jobsViewModel = jobsViewModel;
                _selectedJob = jobsViewModel.SelectedJob;

                string trimDuplicateJobName = _selectedJob.Model.Job.Trim();
                string trimDisplayJobName = trimDuplicateJobName.Trim();
                // Names over 10 characters are cut to their first 10 plus an ellipsis for the
                // label only, e.g. "Building North Wing" becomes "Building N..."; DuplicateJobName
                // keeps the full trimmed text.
                trimDisplayJobName = trimDisplayJobName.Length > 10 ? trimDisplayJobName.Substring(0, 10) + "..." : trimDisplayJobName;
                DisplayJobName = string.Format(ResourceTestFlowMobile.GENERAL_LABEL_JOB_DUPLICATE, trimDisplayJobName);
                DuplicateJobName = trimDuplicateJobName;
            }
            catch (Exception)
            {
                // The dialog is shown and awaited off the UI thread before the popup closes;
                // OnClosed is null-checked because the failure may come before it was assigned.
                TaskRunner.Current.RunNotOnUiThread(() =>
                {
                    dialogService.ShowDialogAndWait(DialogMessage.DeletedJobInUse);
                    OnClosed?.Execute(null);
                });
            }
        }


        public void CloneJob(string expectedName)
        {
            // Null when the jobs list had no selection or construction failed before the
            // assignment, and then nothing is cloned.
            if (_selectedJob != null)
            {
                var newJobGuid = Utility.CloneJob(_selectedJob.JobManager, expectedName);
                _jobsViewModel.CheckJobOnDuplicate(newJobGuid);
            }
        }
    }
}
