/*
 * Finishes job and test creation: it settles which job receives the new tests, adds the entered
 * test identifiers to it, then resets the creation step and closes the modal page. With no job
 * selected, a new job is created. A selected template yields a new job built from it, which is
 * then loaded, and any other selected job is loaded as it is. Each long step runs behind its own
 * progress indicator.
 */
using System.Linq;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class CreateTestCommand : ExecutingDelegateCommand
    {
        private readonly ApplicationStates appStates;
        private readonly TestCreationService testCreationService;
        private readonly TestCreationModel testCreationModel;
        private readonly JobCreationService jobCreationService;
        private readonly TestFlowDialogService dialogService;
        private readonly JobsViewModel jobsViewModel;
        private readonly BaseJobTestCreationViewModel baseJobTestCreationViewModel;

        public CreateTestCommand(ApplicationStates appStates, TestCreationModel testCreationModel, TestCreationService testCreationService, JobCreationService jobCreationService, 
            TestFlowDialogService dialogService, JobsViewModel jobsViewModel, BaseJobTestCreationViewModel baseJobTestCreationViewModel)
        {
            this.appStates = appStates;
            this.testCreationModel = testCreationModel;
            this.testCreationService = testCreationService;
            this.jobCreationService = jobCreationService;
            this.dialogService = dialogService;
            this.jobsViewModel = jobsViewModel;
            this.baseJobTestCreationViewModel = baseJobTestCreationViewModel;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The branches below run before AddTestIdentifiers so that the job it should add to is in
        /// place first.
        /// </summary>
        protected override async void ExecuteInternal(object parameter)
        {
            if (testCreationModel.SelectedJob == null)
            {
                using (var progress = dialogService.DisplayProgress(ResourceTestFlowMobile.JOB_CREATION_INPROGRESS))
                {
                    jobCreationService.CreateJob();
                    progress.DisposeAndWait();
                }
            }
            else
            {
                // Templates do not receive the tests themselves; a copy is made through
                // CreateJobFromTemplate and its returned guid is loaded.
                if (testCreationModel.SelectedJob.Job.JobCategory == JobCategory.Template)
                {
                    using (var progress = dialogService.DisplayProgress(ResourceTestFlowMobile.JOB_CREATION_INPROGRESS))
                    {
                        var guid = jobCreationService.CreateJobFromTemplate(testCreationModel.SelectedJob);

                        // The new job is loaded so that AddTestIdentifiers targets it rather than
                        // the template; the identifiers typed become its tests in the categories
                        // it took from the template.
                        JobHandler.Self().LoadJob(guid);
                        progress.DisposeAndWait();
                    }
                }
                else
                {
                    // An ordinary job is loaded by its guid without any progress indicator.
                    JobHandler.Self().LoadJob(testCreationModel.SelectedJob.JobGuid);
                }
            }

            // This indicator opens after the job step's indicator has been closed, so only one
            // shows at a time.
            using (var progress = dialogService.DisplayProgress(ResourceTestFlowMobile.TESTS_ADDITION_INPROGRESS))
            {
                
                testCreationService.AddTestIdentifiers();
                progress.DisposeAndWait();
            }
            // The step is reset to None before the modal page is popped, so the next creation
            // starts from no step.
            baseJobTestCreationViewModel.CurrentJobTestCreationView = JobTestCreationSteps.None;
            appStates.PopModalPage();
        }
    }
}
