/*
 * Binds one test item of the current job to a test extension view and runs its acquisition as a
 * transaction. ChangeTest selects the test and its properties. StartTest then enters the extension
 * view, and BeginTestTransaction marks the test in progress. Commit or Rollback ends the
 * transaction by reporting a verdict to the test item. Commit writes the verdict, geolocation and
 * last supported result file through the job manager's test operations, and any missing data or
 * failure reports Aborted instead. Deleted test entities close the extension page, and Dispose
 * detaches that listener.
 */
using Android.Runtime;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowMobile.SDK;
using System;
using System.IO;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using System.Linq;
using System.Threading.Tasks;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlowNGMobile.BusinessLogic.SDK;
using Java.Lang;

namespace Ralsanex.TestFlowNG.ViewModels.Extensions
{
    /// <summary>
    /// The same instance serves as test info and, through BeginTestTransaction, as the transaction,
    /// so the transaction's state is the selected test's InProgress flag.
    /// </summary>
    public class TestManager : ITestInfo, ITestTransaction
    {
        readonly IJobManager _jobManager;
        readonly ApplicationStates _appStates;
        readonly Geolocation _geolocation;

        /// <summary>
        /// Set only by ChangeTest; every member that reads it, except Dispose, needs ChangeTest to
        /// have run first.
        /// </summary>
        TestItemViewModel _test;

        public TestManager(IJobManager jobManager, TestExtensionTestInfo testExtensionInfo, ApplicationStates appStates, JobProperties jobProperties, string workspacePath, Geolocation geolocation)
        {
            _jobManager = jobManager;
            _appStates = appStates;
            TestExtensionInfo = testExtensionInfo;
            JobProperties = jobProperties;
            WorkspacePath = workspacePath;

            this._geolocation = geolocation;
            // Removed again in Dispose; until then the job manager's event keeps a reference to
            // this instance.
            _jobManager.JobEntityDeleted += OnJobEntityDeleteEventHandler;
        }

        public void ChangeTest(TestItemViewModel test, TestProperties testProperties)
        {
            _test = test;
            _test.AttentionRequest = false;
            TestProperties = testProperties;
        }

        public void UpdateJobProperties(JobProperties jobProperties)
        {
            JobProperties = jobProperties;
        }

        /// <summary>
        /// Makes Dispose do its work once; a second call returns at once.
        /// </summary>
        volatile bool _disposed;

        public JobProperties JobProperties { get; private set; }
        public TestProperties TestProperties { get; private set; }
        public string WorkspacePath { get; private set; }
        public TestExtensionTestInfo TestExtensionInfo { get; private set; }

        public void Dispose()
        {
            if(_disposed)
            {
                return;
            }
            _disposed = true;

            // A test still acquiring at disposal is reported as Aborted so it does not stay marked
            // in progress.
            if (_test != null && _test.InProgress)
            {
                RollbackedAbortedTestResult();
            }

            _jobManager.JobEntityDeleted -= OnJobEntityDeleteEventHandler;
        }

        public ITestCategory GetTestCategory()
        {
            // Matches the selected test's category GUID against the job's categories, giving null
            // when none matches.
            var result = _jobManager.Job.TestCategories.FirstOrDefault(item => item.ObjectUniqueIdentifier.Equals(_test.TestCategoryGuid));
            if (result == null)
            {
                return null;
            }

            return result;
        }

        public async Task<bool> StartTest(TestExtensionViewModel viewModel)
        {
            // Enter receives this instance; a null view or one left InError returns false without
            // refreshing the main view.
            var view = TestExtensionInfo.IntializeView();
            if (view == null)
            {
                return false;
            }

            await view.Enter(viewModel, this);
            if (view.InError)
            {
                return false;
            }

            viewModel.RefreshMainView();

            return true;
        }

        public void OnJobEntityDeleteEventHandler(object sender, EventArgs<System.Collections.Generic.List<ISynchroObject>> e)
        {
            // Returns unless at least one deleted entity is an ITestIdentifier.
            if (!e.Data.Any(entity => entity is ITestIdentifier))
            {
                return;
            }

            // Navigation changes only when the extension page is the one selected.
            if (_appStates.SelectedPage == ApplicationStates.Page.InJobExtension)
            {
                _appStates.PopPage();
            }
        }

        public ITestTransaction BeginTestTransaction()
        {
            // Dispose aborts while this flag is set; Commit and Rollback clear it.
            _test.InProgress = true;
            return this;
        }

        public bool TestAttentionRequest
        {
            set
            {
                _test.AttentionRequest = value;
            }

            get
            {
                return _test.AttentionRequest;
            }
        }

        public bool IsTestAcquisitionInProgress()
        {
            return _test.InProgress;
        }

        /// <summary>
        /// Relies on TestProperties from ChangeTest; the operations lookup and every verdict update
        /// use this id.
        /// </summary>
        public Guid TestUniqueId => TestProperties.UniqueId;

        public void Rollback()
        {
            ClearUserAttentionRequest();
            RollbackedAbortedTestResult();
        }

        public void Commit()
        {
            ClearUserAttentionRequest();
            // Without test operations for this id the result cannot be stored, so the test ends as
            // Aborted.
            var testOperations = _jobManager.GetTestOperationsFor(TestUniqueId);
            if (testOperations == null)
            {
                RollbackedAbortedTestResult();
                return;
            }

            SetTestResultForCurrentTest(testOperations);
        }

        void ClearUserAttentionRequest()
        {
            TestAttentionRequest = false;
        }

        void RollbackedAbortedTestResult()
        {
            _test.InProgress = false;
            _test.UpdateTestVerdict(new TestResultsChangedEventArgs(TestUniqueId, CompletionStatus.Aborted));
        }

        void SetTestResultForCurrentTest(ITestOperations testOperationsFor)
        {
            // Missing properties or results also end as Aborted before any test operation is
            // called.
            var testResult = TestProperties?.Results;
            if (testResult == null)
            {
                RollbackedAbortedTestResult();
                return;
            }

            var testVerdict = SDKTypeConverter.GetTestVerdictFromTest(testResult.Verdict);
            var aborted = false;

            try
            {
                // Geolocation, verdict and attachment are written inside one synchronization
                // context over the test operations.
                using (new TestSynchronizationContext(testOperationsFor))
                {
                    testOperationsFor.UpdateGeolocation(_geolocation);

                    testOperationsFor.UpdateTestVerdict(testVerdict, testResult.AcquisitionUtcTime);

                    // Adding Results
                    if (testResult.Files.Any())
                    {
                        // Only the last file is considered: with a.csv then b.pdf, only b.pdf is
                        // checked, and it is attached only if its extension, with the leading dot
                        // that Path.GetExtension returns, is in the supported list.
                        var file = testResult.Files.LastOrDefault();
                        var extension = Path.GetExtension(file?.FilePath);
                        if (extension != null && SDKTypeConverter.GetSupportedResultFileExtensions.Contains(extension))
                        {
                            var resultFile = SDKTypeConverter.GetResultAttachmentFile(file);
                            if (resultFile != null)
                            {
                                testOperationsFor.AddResult(resultFile, OnResultFileUploadComplete);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure while writing is logged to the console and sets the flag that the
                // finally block reads, so the outcome becomes Aborted.
                System.Console.WriteLine(ex.ToString());
                aborted = true;
                RollbackedAbortedTestResult();
            }
            finally
            {
                // Skipped after the catch, so the Aborted update made there is kept; otherwise
                // the parsed verdict and the result's completion status are reported.
                if (!aborted)
                {
                    _test.InProgress = false;
                    _test.UpdateTestVerdict(new TestResultsChangedEventArgs(TestUniqueId, testVerdict, testResult.CompletionStatus));
                }
            }
        }

        /// <summary>
        /// Passed to AddResult as the completion callback for the attached result file.
        /// </summary>
        void OnResultFileUploadComplete(ResultFileUploadEventArgs e)
        {
        }
    }
}
