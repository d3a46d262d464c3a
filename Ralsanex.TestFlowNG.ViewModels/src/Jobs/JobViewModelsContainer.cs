/*
 * Keeps one set of job-level view models per job id in a static dictionary, so repeated Create
 * calls for the same job return the same container. The test headers, test lines and job status
 * view models are built on first request and cached. The test lines model is built from the cached
 * headers and status and receives a callback that updates the status. The TestItemsRegistry is
 * created lazily and replaced by a fresh lazy wrapper on Unload, which also disposes the headers
 * and lines models. SetJobModel should come before GetJobStatus or GetTestLinesViewModel, because
 * the status model is constructed with the JobModel current at that moment.
 */
using System;
using System.Collections.Generic;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Extensions;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlowNG.ViewModels.Jobs
{
    /// <summary>
    /// Job view models that don't need to be updated in "real-time".
    /// </summary>
    public class JobViewModelsContainer
    {
        /// <summary>
        /// Registries of job id and container.
        /// </summary>
        private static readonly Dictionary<Guid, JobViewModelsContainer> ContainerRegistries = new Dictionary<Guid, JobViewModelsContainer>();

        private readonly CommandFactory _commandFactory;

        private TestHeadersViewModel _testHeadersViewModel;

        private TestLinesViewModel _testLinesViewModel;

        private JobStatusViewModel _jobStatusViewModel;

        private Ralsanex.Mvvm.Lazy<TestItemsRegistry> _registry;

        private readonly Guid _jobId;

        public TestItemsRegistry Registry
        {
            get { return _registry.Value; }
        }


        public GoToPreviousTestCommand PreviousTestCommand { get; private set; }
        public GoToNextTestCommand NextTestCommand { get; private set; }

        /// <summary>
        ///  Job Detail for the selected job.
        /// </summary>
        public JobModel JobModel { get; private set; }

        /// <summary>
        /// Private constructor.
        /// </summary>
        private JobViewModelsContainer(CommandFactory commandFactory, Guid jobId)
        {
            _commandFactory = commandFactory;
            _jobId = jobId;
            // TestItemsRegistry.Create runs on the first read of Registry, not here.
            _registry = new Ralsanex.Mvvm.Lazy<TestItemsRegistry>(() => TestItemsRegistry.Create(commandFactory, jobId));
            PreviousTestCommand = commandFactory.Get<GoToPreviousTestCommand>();
            NextTestCommand = commandFactory.Get<GoToNextTestCommand>();
        }

        /// <summary>
        /// Get or Create JobViewModelsContainer from job id.
        /// </summary>
        /// <returns>Job view models container.</returns>
        public static JobViewModelsContainer Create(CommandFactory commandFactory, Guid jobId)
        {
            JobViewModelsContainer viewModelsContainer;
            // An existing container is returned as is, so the commandFactory passed on later calls
            // for the same job is not used.
            if (!ContainerRegistries.TryGetValue(jobId, out viewModelsContainer))
                ContainerRegistries[jobId] = viewModelsContainer = new JobViewModelsContainer(commandFactory, jobId);

            return viewModelsContainer;
        }

        public void SetJobModel(JobModel jobModel)
        {
            JobModel = jobModel;
        }

        public void Unload()
        {
            if (_testHeadersViewModel != null)
            {
                _testHeadersViewModel.Dispose();
                _testHeadersViewModel = null;
            }

            if (_testLinesViewModel != null)
            {
                _testLinesViewModel.Dispose();
                _testLinesViewModel = null;
            }

            // Disposing and rewrapping means the next Registry read builds a new registry; the job
            // status model is not cleared and is kept across Unload.
            Registry.Dispose();
            _registry = new Ralsanex.Mvvm.Lazy<TestItemsRegistry>(() => TestItemsRegistry.Create(_commandFactory, _jobId));
        }

        public TestHeadersViewModel GetTestHeaders(IJob job)
        {
            if (_testHeadersViewModel == null)
            {
                _testHeadersViewModel = new TestHeadersViewModel();
                // The job is loaded once; later calls with another job return the model built for
                // the first one.
                _testHeadersViewModel.LoadJob(job);
            }

            return _testHeadersViewModel;
        }

        public JobStatusViewModel GetJobStatus()
        {
            if (_jobStatusViewModel == null)
            {
                _jobStatusViewModel = new JobStatusViewModel(JobModel, _commandFactory);
            }

            return _jobStatusViewModel;
        }

        public TestLinesViewModel GetTestLinesViewModel(IJob job)
        {
            if (_testLinesViewModel == null)
            {
                var testHeaders = GetTestHeaders(job);
                var status = GetJobStatus();
                // The closure reads JobModel when it runs, so a later SetJobModel is reflected in
                // status updates.
                Action updateStatus = () => status.UpdateJobCompletionStatus(JobModel);
                _testLinesViewModel = Registry.CreateTestLinesViewModel(job, testHeaders, updateStatus);
            }

            return _testLinesViewModel;
        }

        public TestItemViewModel SetCurrentTest(Guid currentTest, Guid testCategory)
        {
            // The previous and next commands share the same on-demand list and start from the same
            // test; the current item is taken from the next command and marked dirty in the
            // registry.
            var enumerator = Registry.GetTestOnDemandList(testCategory);
            PreviousTestCommand.Initialize(currentTest, enumerator);
            NextTestCommand.Initialize(currentTest, enumerator);
            var currentTestItem = NextTestCommand.CurrentTest;
            Registry.AddDirtyTest(currentTestItem);

            return currentTestItem;
        }

        public TestsEnumerator GetTestsEnumerator(IJob job, ITestCategory testCategory, TestManager testManager)
        {
            var testOnDemandList = Registry.GetTestOnDemandList(testCategory.ObjectUniqueIdentifier);
            // Each call returns a new enumerator, already positioned on the category's first test.
            return new TestsEnumerator(job, testManager, testOnDemandList, testCategory);
        }

    }
}
