/*
 * Adapts the job-assignment validation command to act on the job passed as the command parameter,
 * and allows it only when no jobs are checked in the list.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    class AssigmentJobCommandWithParameter : ValidateJobAssignmentCommand
    {
        public AssigmentJobCommandWithParameter(TestFlowDialogService dialogService,
            ApplicationStates applicationStates, JobsViewModel jobsViewModel,
            SelfAssignJobViewModel selfAssignJobViewModel, IUserAuthentication authentication)
            : base(dialogService, applicationStates, jobsViewModel, selfAssignJobViewModel, authentication)
        {
        }

        protected override JobViewModel GetSelectedJob(object parameter)
        {
            // Any parameter that is not a JobViewModel, including null, yields null.
            return parameter as JobViewModel;
        }

        protected override bool IsJobCheckCountOk(int jobCheckCount)
        {
            // Zero checked jobs is the only accepted count; one or more return false.
            return jobCheckCount == 0;
        }
    }
}
