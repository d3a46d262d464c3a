using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Handles editing the properties for a job.
    /// </summary>
    /// <seealso cref="Ralsanex.TestFlowNG.ViewModels.Commands.EditJobPropertiesCommand" />
    public class EditJobPropertiesCommandWithParameter : EditJobPropertiesCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EditJobPropertiesCommandWithParameter" /> class.
        /// </summary>
        /// <param name="applicationStates">The application states.</param>
        /// <param name="jobsViewModel">The jobs viewmodel.</param>
        /// <param name="dialogService">The testflow dialog service.</param>
        public EditJobPropertiesCommandWithParameter(ApplicationStates applicationStates, JobsViewModel jobsViewModel, TestFlowDialogService dialogService)
            : base(applicationStates, jobsViewModel, dialogService)
        {
        }

        /// <summary>
        /// IsJobCheckCountOk.
        /// </summary>
        /// <param name="jobCheckCount">jobCheckCount.</param>
        /// <returns>Return IsJobCheckCountOk.</returns>
        protected override bool IsJobCheckCountOk(int jobCheckCount)
        {
            // Only allowed while no jobs are checked, so the parameter job is the sole target.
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
