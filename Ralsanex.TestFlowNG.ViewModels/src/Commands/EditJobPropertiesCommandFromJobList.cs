/*
 * Opens the job properties editor from the job list. The job comes from the parameter via LoadJob,
 * and a null job ends the command silently. While online, a job that is syncing up or down gets a
 * dialog instead. Otherwise EditJobPropertiesCommand is fetched from the factory, initialised and
 * run with a null parameter.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class EditJobPropertiesCommandFromJobList : EditJobCommand
    {
        readonly CommandFactory commandFactory;
        public EditJobPropertiesCommandFromJobList(ApplicationStates applicationStates, JobsViewModel jobsViewModel, TestFlowDialogService dialogService, CommandFactory commandFactory) : 
            base(applicationStates, jobsViewModel, dialogService, ApplicationStates.ModalPage.JobProperties)
        {
            this.commandFactory = commandFactory;
        }

        protected override void ExecuteInternal(object parameter)
        {
            JobViewModel jobViewModel = LoadJob(parameter);
            if (jobViewModel == null)
                return;
            if (SynchronizationService.Instance.Online)
            {
                if (jobViewModel.SyncStatus == SyncStatus.SyncingUp || jobViewModel.SyncStatus == SyncStatus.SyncingDown)
                {
                    DialogService.ShowDialog(DialogMessage.SynchronizationInProgress);
                    return;
                }
            }
            EditJobPropertiesCommand cmd = commandFactory.Get<EditJobPropertiesCommand>();
            // Initialize is called on each run, always before Execute.
            cmd.Initialize();
            cmd.Execute(null);
        }
    }
}
