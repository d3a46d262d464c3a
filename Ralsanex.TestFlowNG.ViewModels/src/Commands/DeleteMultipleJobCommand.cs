using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Handles deleting multiple jobs.
    /// </summary>
    public class DeleteMultipleJobCommand : EditJobCommand
    {
        private readonly DeleteJobCommand _deleteJobCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteMultipleJobCommand" /> class.
        /// </summary>
        /// <param name="applicationStates">The application states.</param>
        /// <param name="jobsViewModel">The jobs viewmodel.</param>
        /// <param name="dialogService">The testflow dialog service.</param>
        /// <param name="deleteJobCommand">The delete job command.</param>
        public DeleteMultipleJobCommand(ApplicationStates applicationStates, JobsViewModel jobsViewModel, TestFlowDialogService dialogService, DeleteJobCommand deleteJobCommand)
            : base(applicationStates, jobsViewModel, dialogService, ApplicationStates.ModalPage.None, false)
        {
            _deleteJobCommand = deleteJobCommand;
        }

        /// <inheritdoc />
        protected override void ExecuteInternal(object parameter)
        {
            // Deletes each checked job through the single-job command before the base edit
            // handling runs.
            foreach (JobViewModel jobViewModel in JobsViewModel.GetCheckedJobs())
            {
                _deleteJobCommand.Execute(jobViewModel);
            }

            // Runs after the deletes so the base logic sees the reduced job list.
            base.ExecuteInternal(parameter);
        }
    }
}
