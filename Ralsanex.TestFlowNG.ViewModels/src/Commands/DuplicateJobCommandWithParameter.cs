using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Handles duplicating a job from a given parameter.
    /// </summary>
    /// <seealso cref="Ralsanex.TestFlowNG.ViewModels.Commands.DuplicateJobCommand" />
    public class DuplicateJobCommandWithParameter : DuplicateJobCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicateJobCommandWithParameter"/> class.
        /// </summary>
        /// <param name="applicationStates">The appliction states.</param>
        /// <param name="jobsViewModel">The jobs view model.</param>
        /// <param name="dialogService">The dialog service.</param>
        public DuplicateJobCommandWithParameter(ApplicationStates applicationStates, JobsViewModel jobsViewModel, TestFlowDialogService dialogService)
            : base(applicationStates, jobsViewModel, dialogService)
        {
        }

        /// <summary>
        /// Allows derived classes to check the number of checked job view models.
        /// </summary>
        /// <param name="jobCheckCount">The number of checked job view models.</param>
        /// <returns>
        /// True, if a job can be duplicated; otherwise false.
        /// </returns>
        protected override bool IsJobCheckCountOk(int jobCheckCount)
        {
            // Duplicating by parameter is only allowed while no jobs are checked, so a checked
            // selection cannot conflict with the chosen job.
            return jobCheckCount == 0;
        }

        /// <summary>
        /// Gets the JobViewModel - derived classes supply whether to use a parameter or the selected item.
        /// </summary>
        protected override JobViewModel GetSelectedJob(object parameter)
        {
            // A parameter that is not a JobViewModel yields null.
            return parameter as JobViewModel;
        }
    }
}
