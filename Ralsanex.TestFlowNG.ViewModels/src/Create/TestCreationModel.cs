/*
 * Holds the state shared by the test creation pages: the identifier list, the identifier being
 * edited, the chosen test types and, through JobsViewModel, the selected job. A default Fiber ID
 * identifier is added at construction and after each RefreshTestIdentifierList when the selected
 * job allows it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    public class TestCreationModel : NotifierObject
    {
        public const int DEFAULT_IDENTIFIER_TO_COUNT = 12;

        private const string DEFAULT_FROM = "Fiber 001";
        private readonly ObservableCollection<CustomIdentifierTypeModel> testIdentifierList;
        private readonly JobsViewModel jobsViewModel;
        private readonly string defaultTo = "Fiber 0";

        public TestCreationModel(JobsViewModel jobsViewModel)
        {
            // Appending the int gives "Fiber 012", the same nine characters as DEFAULT_FROM, which
            // the equal-length check in EditIdentifierViewModel requires; a count of 100 would
            // give "Fiber 0100" and fail that check.
            defaultTo += DEFAULT_IDENTIFIER_TO_COUNT;
            this.jobsViewModel = jobsViewModel;
            SelectedTestTypes = new Dictionary<string, string>();
            testIdentifierList = new ObservableCollection<CustomIdentifierTypeModel>();
            AddDefaultTestIdentifiers();
        }

        public ObservableCollection<CustomIdentifierTypeModel> TestIdentifierList
        {
            get
            {
                return this.testIdentifierList;
            }
        }

        public CustomIdentifierTypeModel CurrentCustomIdentifierTypeModel { get; set; }

        public JobViewModel SelectedJob
        {
            get
            {
                return this.jobsViewModel.SelectedJob;
            }
        }

        /// <summary>
        /// TestCreationService reads each key as a test type and each value as its display name.
        /// </summary>
        public Dictionary<string, string> SelectedTestTypes { get; set;}

        public void RefreshTestIdentifierList()
        {
            // Clears the chosen types and the identifiers together, then puts the default
            // identifier back when the job conditions allow it.
            SelectedTestTypes.Clear();
            TestIdentifierList.Clear();
            AddDefaultTestIdentifiers();
        }

        private void AddDefaultTestIdentifiers()
        {
            // The default is added when no job is selected, when the job is a ZalronexConsumer
            // job, or when it is a template with no test categories yet.
            if( this.jobsViewModel.SelectedJob == null || this.jobsViewModel.SelectedJob.Job.JobCategory == TestFlow.JobManager.Definitions.JobCategory.ZalronexConsumer || 
                (this.jobsViewModel.SelectedJob.Job.JobCategory == TestFlow.JobManager.Definitions.JobCategory.Template && !this.jobsViewModel.SelectedJob.Job.TestCategories.Any()))
            {
                var identifier = new CustomIdentifierTypeModel(global::Ralsanex.TestFlowNGMobile.MobileResources.ResourceTestFlowMobile.TEST_IDENTIFIER_Fiber_ID, DEFAULT_FROM, defaultTo, string.Empty, Guid.NewGuid());
                this.testIdentifierList.Add(identifier);
            }
        }

        public int SelectedIndex { get; set; }
    }
}
