using System;
using System.ComponentModel;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Command to cancel the current duplicate job and close the page
    /// </summary>

    public class CloseDuplicateJobCommand : ExecutingDelegateCommand
    {
        private readonly TestFlowDialogService _dialogService;
        private readonly ApplicationStates _applicationStates;
        private DuplicateJobViewModel _duplicateJobViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseDuplicateJobCommand"/> class.
        /// </summary>
        public CloseDuplicateJobCommand(TestFlowDialogService dialogService, ApplicationStates applicationStates)
        {
            _dialogService = dialogService;
            _applicationStates = applicationStates;
        }

        /// <summary>
        /// Initializes the command with current <see cref="DuplicateJobViewModel"/> instance.
        /// </summary>
        public void Initialize(DuplicateJobViewModel duplicateJobViewModel)
        {
            // The handler is detached from the previous view model so a reused command neither
            // leaks it nor reacts to stale changes.
            if (_duplicateJobViewModel != null)
            {
                _duplicateJobViewModel.PropertyChanged -= DuplicateJobViewModelOnChanged;
            }
            
            _duplicateJobViewModel = duplicateJobViewModel;

            _duplicateJobViewModel.PropertyChanged += DuplicateJobViewModelOnChanged;
            // CanExecute depends on the new model's name, so bound buttons are refreshed
            // immediately.
            RaiseCanExecuteChanged();
        }

        private void DuplicateJobViewModelOnChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == DuplicateJobViewModel.PropertyDuplicateJobName)
            {
                RaiseCanExecuteChanged();
            }
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            // A name made only of whitespace counts as empty and disables the command.
            // DuplicateJobName must not be null here, or Trim throws.
            return !string.IsNullOrEmpty(_duplicateJobViewModel.DuplicateJobName.Trim());
        }

        protected override void ExecuteInternal(object parameter)
        {
            try
            {
                string newName = _duplicateJobViewModel.DuplicateJobName.Trim();
                // Checked again because the name can change between CanExecute and Execute.
                if (!string.IsNullOrEmpty(newName))
                {
                    // Pop the Model Page -> for dismiss the featured page.
                    _applicationStates.PopupPopPage();
                    // Change the cloned job name. Only if tje new name is not empty.
                    CreateDuplicateJobAsync(newName);

                    // Pop the Featured Page -> for Navigate to the JobListing Page.
                    _applicationStates.SetRootPage(ApplicationStates.Page.JobList);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(this, ex);
                _dialogService.ShowDialogAndWait(DialogMessage.DuplicateError);
            }
        }

        private void CreateDuplicateJobAsync(string expectedName)
        {
            // Cloning runs off the UI thread and is not awaited. Navigation to the job list
            // happens before the clone finishes, and exceptions thrown inside the clone are not
            // caught by the surrounding try block.
            TaskRunner.Current.RunNotOnUiThread(() => { _duplicateJobViewModel.CloneJob(expectedName); });
        }
    }    
}
