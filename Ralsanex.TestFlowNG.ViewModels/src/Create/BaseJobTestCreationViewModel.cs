/*
 * Holds the current step of the job and test creation flow, together with the local template list.
 * ResetModalView picks the starting step: AddIdentifier when the jobs view has a job selected,
 * otherwise TemplateSelection if any local template exists, otherwise CreateJob. Next moves to
 * CreateJob and Cancel moves to None. AddIdentifierViewModel also reads IsTemplateAvailable to
 * choose its title.
 */
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    public class BaseJobTestCreationViewModel : BaseCreationViewModel
    {
        public static string PropertyCurrentModalPage = "CurrentJobTestCreationView";

        private readonly JobsViewModel jobsViewModel;

        private JobTestCreationSteps currentJobTestCreationView;

        public JobTestCreationSteps CurrentJobTestCreationView
        {
            get => currentJobTestCreationView;
            // Setting the step goes through ChangeProperty under the PropertyCurrentModalPage
            // name.
            set => ChangeProperty(PropertyCurrentModalPage, value, ref currentJobTestCreationView);
        }
        public bool IsTemplateAvailable { get; set; }
        public List<IJobSummary> TemplateList { get; set; }

        public BaseJobTestCreationViewModel(JobsViewModel jobsViewModel)
        {
            this.jobsViewModel = jobsViewModel;
        }

        public void ResetModalView()
        {
            // TemplateList and IsTemplateAvailable are refreshed on every reset, before the step
            // is chosen from them.
            TemplateList = JobManager.GetLocalTemplateList().ToList();
            IsTemplateAvailable = TemplateList.Any();

            var newJobModelView = IsTemplateAvailable ? JobTestCreationSteps.TemplateSelection : JobTestCreationSteps.CreateJob;

            CurrentJobTestCreationView = jobsViewModel.SelectedJob != null ? JobTestCreationSteps.AddIdentifier : newJobModelView;
        }

        protected override void Next()
        {
            CurrentJobTestCreationView = JobTestCreationSteps.CreateJob;
        }

        protected override void Cancel()
        {
            CurrentJobTestCreationView = JobTestCreationSteps.None;
        }
    }
}
