/*
 * Presents one job in the job list and, once the job is opened, drives its tests. Refresh takes a
 * JobModel, fixes JobGuid and fills the display properties: comment, attachment flag, assignees,
 * due date and sync status. A JobViewModelsContainer, created lazily for that JobGuid, holds the
 * job's models and navigation commands. Load acquires the job's JobManager, marks the job as
 * opened for the server downloader and uploader, and subscribes to its change events; Unload
 * undoes this and disposes every TestManager. InitializeTest picks or creates one TestManager per
 * test category and gives it properties built from the job, the test and its workspace folder.
 * Refresh must run before any member that touches the container, and Load before any member that
 * dereferences Job or JobManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Extensions;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Jobs
{
    /// <summary>
    /// The constructor subscribes to the shared ApplicationStates, so Dispose must be called to
    /// detach the instance from it.
    /// </summary>
    public class JobViewModel : BaseViewModel
    {
        /// <summary>
        /// Created on first access to JobViewModelsContainer. Its factory throws while JobGuid is
        /// still empty, so that first access has to come after Refresh has set the job id.
        /// </summary>
        private readonly Ralsanex.Mvvm.Lazy<JobViewModelsContainer> _jobViewModelsContainer;
        /// <summary>
        /// Holds one TestManager per test category. InitializeTest fills it through SetTestManager,
        /// and Unload disposes and clears it.
        /// </summary>
        private readonly Dictionary<ITestCategory, TestManager> _testManagers;
        private readonly TestExtensionContainer _testExtensionContainer;
        private readonly ApplicationStates _appStates;
        private readonly ValidateJobAssignmentFromJobListCommand _validateJobAssignmentCommand;
        private readonly IUserAuthentication _authentication;

        /// <summary>
        /// Holds the test object last passed through InitializeTest. It is compared by reference to
        /// detect re-entry into the same test object.
        /// </summary>
        private TestItemViewModel _currentTest;

        private SyncStatus _syncStatus;
        private bool _hasComment;
        private bool _hasAttachment;
        private string _comment;
        private string _jobName;
        private JobCategory _jobCategory;
        private TestLinesViewModel _lines;
        private bool _displayAssignees;
        private string _assignees;
        private string _dueDate;
        private bool _dueDatePassed;

        private bool _isChecked;
        /// <summary>
        /// Holds the LastUpdated value of the JobModel last given to Refresh. It starts at zero, so
        /// the first Refresh with a nonzero LastUpdated recomputes the completion status.
        /// </summary>
        private long _lastUpdated;
        /// <summary>
        /// Makes Dispose run its work only once.
        /// </summary>
        private bool _disposed;
        private Geolocation _geolocation;

        /// <summary>
        /// Static and shared by every instance, so it counts checked jobs across the whole list.
        /// Only the IsChecked setter changes it.
        /// </summary>
        public static int CheckedCount { get; private set; }

        public JobViewModel(CommandFactory commandFactory, TestExtensionContainer testExtensionContainer,
            ApplicationStates appStates, IUserAuthentication authentication, Geolocation geoLocation)
        {
            this._testExtensionContainer = testExtensionContainer;
            _appStates = appStates;
            _authentication = authentication;
            _geolocation = geoLocation;

            // Only the check command is initialized with this instance here. The other commands
            // are taken from the factory as they are.
            var checkJobCommand = commandFactory.Get<CheckJobCommand>();
            checkJobCommand.Initialize(this);

            SelectCommand = checkJobCommand;
            CheckJobAndEditCommand = commandFactory.Get<CheckJobAndEditCommand>();

            OpenJobCommand = commandFactory.Get<OpenJobsCommand>();
            _validateJobAssignmentCommand = commandFactory.Get<ValidateJobAssignmentFromJobListCommand>();
            _testManagers = new Dictionary<ITestCategory, TestManager>();
            // The factory is captured so the container is not built until the job id is known.
            _jobViewModelsContainer = new Ralsanex.Mvvm.Lazy<JobViewModelsContainer>(() => CreateContainer(commandFactory));

            JobGuid = Guid.Empty;
            _appStates.PropertyChanged += AppStatesOnPropertyChanged;
        }

        private JobViewModelsContainer CreateContainer(CommandFactory commandFactory)
        {
            // Guards the lazy factory: touching JobViewModelsContainer before Refresh has set
            // JobGuid ends here with an exception.
            if (JobGuid == Guid.Empty)
            {
                throw new Exception("Container created without job.");
            }

            return JobViewModelsContainer.Create(commandFactory, JobGuid);
        }

        public JobViewModelsContainer JobViewModelsContainer => _jobViewModelsContainer.Value;

        public override void Dispose()
        {
            // Repeated Dispose calls return here, so handlers are not detached twice and Unload
            // does not run again.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            base.Dispose();
            // Detaching from ApplicationStates before Unload means no page change can raise
            // CanOpenJob on an instance that is being torn down.
            _appStates.PropertyChanged -= AppStatesOnPropertyChanged;
            Unload();
        }

        private void AppStatesOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // CanOpenJob depends on the current page, so a change of the selected page is passed
            // on as a change of CanOpenJob.
            if (e.PropertyName == ApplicationStates.PropertySelectedPage)
            {
                OnPropertyChanged(PropertyCanOpenJob);
            }
        }

        public bool CanOpenJob
        {
            get { return _appStates.IsCurrentPage(ApplicationStates.Page.JobList); }
        }

        /// <summary>
        /// These names are passed to ChangeProperty and OnPropertyChanged. They must match the
        /// property names, or bound views will not update.
        /// </summary>
        public static readonly string PropertySyncStatus = "SyncStatus";
        public static readonly string PropertyHasComment = "HasComment";
        public static readonly string PropertyHasAttachment = "HasAttachment";
        public static readonly string PropertyComment = "Comment";
        public static readonly string PropertyDisplayAssignees = "DisplayAssignees";
        public static readonly string PropertyAssignees = "Assignees";
        public static readonly string PropertyJobName = "JobName";
        public static readonly string PropertyDueDate = "DueDate";
        public static readonly string PropertyDueDatePassed = "DueDatePassed";
        public static readonly string PropertyJobStatus = "JobStatus";
        public static readonly string PropertyIsChecked = "IsChecked";
        public static readonly string PropertySelectCommand = "SelectCommand";
        public static readonly string PropertyCanOpenJob = "CanOpenJob";
        public static readonly string PropertyOpenJobCommand = "OpenJobCommand";
        public static readonly string PropertyAssignJobCommand = "AssignJobCommand";
        public static readonly string PropertyLines = "Lines";
        public static readonly string PropertyJobCategory = "JobCategory";

        public Guid JobGuid { get; private set; }
        public IJobManager JobManager { get; private set; }

        public IJob Job
        {
            get
            {
                // Job stays null until Load sets JobManager, and it is null again after Unload.
                if (JobManager == null)
                {
                    return null;
                }

                return JobManager.Job;
            }
        }

        public ICommand CheckJobAndEditCommand { get; private set; }

        public ICommand SelectCommand { get; private set; }

        public ICommand OpenJobCommand { get; private set; }

        public ICommand AssignJobCommand
        {
            get { return _validateJobAssignmentCommand; }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Setting true adds one to the shared CheckedCount and setting false subtracts
                // one. The lambda uses the setter's value, not its own argument.
                ChangeProperty(PropertyIsChecked, value, ref _isChecked,
                    check => { CheckedCount += value ? 1 : -1; });
            }
        }

        public SyncStatus SyncStatus
        {
            get { return _syncStatus; }
            private set { ChangeProperty(PropertySyncStatus, value, ref _syncStatus); }
        }

        public bool HasComment
        {
            get { return _hasComment; }
            private set { ChangeProperty(PropertyHasComment, value, ref _hasComment); }
        }

        public bool HasAttachment
        {
            get { return _hasAttachment; }
            private set { ChangeProperty(PropertyHasAttachment, value, ref _hasAttachment); }
        }

        public string Comment
        {
            get { return _comment; }
            private set { ChangeProperty(PropertyComment, value, ref _comment); }
        }

        public bool DisplayAssignees
        {
            get { return _displayAssignees; }
            private set { ChangeProperty(PropertyDisplayAssignees, value, ref _displayAssignees); }
        }

        public string Assignees
        {
            get { return _assignees; }
            private set { ChangeProperty(PropertyAssignees, value, ref _assignees); }
        }

        public string JobName
        {
            get { return _jobName; }
            private set { ChangeProperty(PropertyJobName, value, ref _jobName); }
        }

        public JobCategory JobCategory
        {
            get { return _jobCategory; }
            private set { ChangeProperty(PropertyJobCategory, value, ref _jobCategory); }
        }

        public string DueDate
        {
            get { return _dueDate; }
            private set { ChangeProperty(PropertyDueDate, value, ref _dueDate); }
        }

        public bool DueDatePassed
        {
            get { return _dueDatePassed; }
            private set { ChangeProperty(PropertyDueDatePassed, value, ref _dueDatePassed); }
        }

        public JobModel Model
        {
            get { return this.JobViewModelsContainer.JobModel; }
        }

        public void RefreshComment()
        {
            // Reads the first user comment and the first predefined comment straight from Job, so
            // it needs Load to have run. Refresh uses the JobModel overload instead.
            var userComment = Job.Comments?.FirstOrDefault()?.Comment;
            var preDefinedComment = Job.PredefinedComments?.FirstOrDefault()?.Comment;
            RefreshComment(userComment, preDefinedComment);
        }

        public void RefreshAttachment()
        {
            // Uses the loaded Job's attachment list, while the JobModel overload below reads a
            // ready-made flag.
            HasAttachment = Job.Attachments.Any();
        }

        private void RefreshComment(JobModel jobModel)
        {
            RefreshComment(jobModel.UserComment, jobModel.PredefinedComment);
        }

        private void RefreshComment(string userComment, string preDefinedComment)
        {
            // Traces: user "Leak" with predefined "Retest" gives "Leak Retest". User only or
            // predefined only gives that text alone. Both null or empty give an empty Comment and
            // HasComment false.
            var hasComment = true;
            var comment = string.Empty;
            if (string.IsNullOrEmpty(userComment))
            {
                if (string.IsNullOrEmpty(preDefinedComment))
                {
                    hasComment = false;
                }
                else
                {
                    comment = preDefinedComment;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(preDefinedComment))
                {
                    comment = userComment;
                }
                else
                {
                    comment = string.Format("{0} {1}", userComment, preDefinedComment);
                }
            }

            // Turns multi-line comments into one line for the list row; for example "a" + NewLine
            // + "b" becomes "a b".
            comment = comment.Replace(Environment.NewLine, " ");

            Comment = comment;
            HasComment = hasComment;
        }

        private void RefreshAttachment(JobModel jobModel)
        {
            HasAttachment = jobModel.HasAttachments;
        }

        public void Refresh(JobModel jobModel)
        {
            // One instance is bound to one job. The first Refresh fixes JobGuid, and a later model
            // for another job is rejected.
            if (JobGuid != Guid.Empty && JobGuid != jobModel.JobId)
            {
                throw new Exception("Refresh called on different jobs");
            }

            // JobGuid is set before the next line touches the container for the first time,
            // because the lazy factory throws on an empty id.
            JobGuid = jobModel.JobId;

            // The model is stored in the container before the sync status is read, because
            // RefreshSyncStatus reads it back from there.
            JobViewModelsContainer.SetJobModel(jobModel);

            RefreshSyncStatus();

            // The completion status is recomputed only when the model's LastUpdated differs from
            // the last one seen. Other refreshes skip that work.
            if (_lastUpdated != jobModel.LastUpdated)
            {
                _lastUpdated = jobModel.LastUpdated;
                JobViewModelsContainer.GetJobStatus().UpdateJobCompletionStatus(jobModel);
            }

            RefreshComment(jobModel);
            RefreshAttachment(jobModel);

            JobName = jobModel.Job;
            JobCategory = jobModel.JobCategory;

            var assignees = GetAssignees(jobModel);
            DisplayAssignees = !string.IsNullOrEmpty(assignees);
            Assignees = assignees;

            if (jobModel.DueDate.HasValue)
            {
                var value = jobModel.DueDate.Value;
                // Formatted with the current culture's short date pattern, so the text follows the
                // device's regional settings.
                DueDate = value.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                    CultureInfo.CurrentCulture);
                // Compared with today at midnight, so a job due today, at any time of day, is not
                // marked as passed.
                DueDatePassed = value < DateTime.Today;
            }
            else
            {
                DueDate = string.Empty;
                DueDatePassed = false;
            }

            // Assignees may have changed, so the assign command is told to check again whether it
            // can run.
            _validateJobAssignmentCommand.RaiseCanExecuteChanged();
        }

        public void RefreshSyncStatus()
        {
            // Uses the model last stored in the container by Refresh, not a freshly read one.
            SyncStatus = GetSyncStatus(this.JobViewModelsContainer.JobModel);
        }

        private string GetAssignees(JobModel jobModel)
        {
            // Traces: A "Ann" with B "Bob" gives "Ann, Bob". Only one set gives that name. Neither
            // set gives an empty string, which hides the assignee display.
            if (string.IsNullOrEmpty(jobModel.OperatorA))
            {
                if (string.IsNullOrEmpty(jobModel.OperatorB))
                {
                    return string.Empty;
                }

                return jobModel.OperatorB;
            }

            if (string.IsNullOrEmpty(jobModel.OperatorB))
            {
                return jobModel.OperatorA;
            }

            return string.Format("{0}, {1}", jobModel.OperatorA, jobModel.OperatorB);
        }

        private SyncStatus GetSyncStatus(JobModel jobModel)
        {
            // The checks are in priority order: a download in progress wins over everything else,
            // then an upload, then the synced flag.
            if (jobModel.SyncingDown)
            {
                return SyncStatus.SyncingDown;
            }
            if (jobModel.SyncingUp)
            {
                // An upload in progress is shown as Unsynched rather than as its own state.
                return SyncStatus.Unsynched;
            }

            if (jobModel.IsSynced)
            {
                return SyncStatus.Synced;
            }

            // Only a job that is not synced and not syncing looks at the connection: online shows
            // Unsynched, offline shows NoConnection.
            if (SynchronizationService.Instance.Online)
            {
                return SyncStatus.Unsynched;
            }

            return SyncStatus.NoConnection;
        }

        public void Load()
        {
            // A second Load while loaded does nothing, so callers such as CanDelete may call it
            // freely.
            if (JobManager != null)
            {
                return;
            }

            // Acquires the JobManager for this JobGuid. The matching JobManager.Release is in
            // Unload's finally block.
            JobManager = Ralsanex.TestFlow.JobManager.Client.JobManager.For(JobGuid);
            // Both the downloader and the uploader are told which job is open. Unload resets them
            // to Guid.Empty.
            ServerJobDownLoader.SetOpenedJob(JobGuid);
            ServerJobUploader.SetOpenedJob(JobGuid);
            // Writes to the field directly, so no Lines change notification is raised here.
            // RefreshData goes through the property instead.
            _lines = JobViewModelsContainer.GetTestLinesViewModel(Job);

            // Deleted entities and completed test-list transactions both lead to RefreshData,
            // which rebuilds the lines.
            JobManager.JobEntityDeleted += JobManager_JobEntityDeleted;
            JobManager.TestListTransactionCompleted += JobManager_TestListTransactionCompleted;
        }

        private void JobManager_TestListTransactionCompleted()
        {
            RefreshData();
        }

        public void Unload()
        {
            // Unload without a prior Load returns here, so it does not release or reset anything.
            if (JobManager == null)
            {
                return;
            }

            // Handlers are detached and JobManager is cleared before the fallible cleanup, so a
            // second Unload returns early even if the steps below throw.
            JobManager.JobEntityDeleted -= JobManager_JobEntityDeleted;
            JobManager.TestListTransactionCompleted -= JobManager_TestListTransactionCompleted;
            JobManager = null;

            try
            {
                foreach (var testManager in _testManagers.Values)
                {
                    testManager.Dispose();
                }

                _testManagers.Clear();
                JobViewModelsContainer.Unload();
                ServerJobDownLoader.SetOpenedJob(Guid.Empty);
                ServerJobUploader.SetOpenedJob(Guid.Empty);
            }
            catch (Exception exception)
            {
                // Cleanup failures are only logged at debug level and not rethrown, so Dispose
                // does not fail because of them.
                Log.LogDebug(this, exception);
            }
            finally
            {
                Log.LogDebug(this, "Unload/Release");
                // Runs whether or not the cleanup above failed, pairing with JobManager.For in
                // Load.
                Ralsanex.TestFlow.JobManager.Client.JobManager.Release(JobGuid);
            }
        }

        public TestManager GetTestManager(ITestCategory testCategory)
        {
            TestManager testManager;
            // Returns null when no manager has been registered for the category.
            _testManagers.TryGetValue(testCategory, out testManager);
            return testManager;
        }

        public TestHeadersViewModel GetTestHeaders()
        {
            return this.JobViewModelsContainer.GetTestHeaders(Job);
        }

        public JobStatusViewModel JobStatus => JobViewModelsContainer.GetJobStatus();

        public TestLinesViewModel Lines
        {
            get { return _lines; }
            private set { ChangeProperty(PropertyLines, value, ref _lines); }
        }

        public void SetTestManager(ITestCategory testCategory, TestManager testManager)
        {
            // Dictionary.Add throws on a duplicate category. InitializeTest calls this only after
            // finding no manager for the category.
            _testManagers.Add(testCategory, testManager);
        }

        public bool IsAnyTestAcquisitionInProgress()
        {
            return _testManagers.Values.Any(testManager => testManager.IsTestAcquisitionInProgress());
        }

        public bool IsAnyTestAttentionRequestInProgress()
        {
            return _testManagers.Values.Any(t => t.TestAttentionRequest);
        }

        public void UpdateTestsVerdict()
        {
            // Updates the verdicts first, then switches synchronization on. This needs a loaded
            // JobManager.
            JobViewModelsContainer.Registry.UpdateTestsVerdict();
            StartSync();
        }

        public void StartSync()
        {
            // JobManager is null unless Load has run, so this must follow Load.
            JobManager.SynchroActive = true;
        }

        public DialogMessage CanQuitOrExecuteNewTest()
        {
            return JobViewModelsContainer.Registry.CanQuitOrExecuteNewTest();
        }

        public DialogMessage CanQuitOrExecuteNewTest(TestItemViewModel currentTest)
        {
            return JobViewModelsContainer.Registry.CanQuitOrExecuteNewTest(currentTest);
        }

        public GoToPreviousTestCommand GetPreviousTestCommand()
        {
            return JobViewModelsContainer.PreviousTestCommand;
        }

        public GoToNextTestCommand GetNextTestCommand()
        {
            return JobViewModelsContainer.NextTestCommand;
        }

        public TestsEnumerator GetTestsEnumerator(ITestCategory testCategory)
        {
            var testManager = GetTestManager(testCategory);
            // testManager may be null here when no manager exists yet for the category.
            return JobViewModelsContainer.GetTestsEnumerator(Job, testCategory, testManager);
        }

        public bool IsAnyTestExecuted()
        {
            return JobStatus.IsAnyTestExecuted();
        }

        /// <summary>
        /// Result codes of InitializeTest.
        /// </summary>
        public enum Error
        {
            None,
            TestNotSupported,
            ExtensionInError,
        }

        public Error InitializeTest(Guid testGuid, Guid testCategoryGuid, out TestManager testManager)
        {
            // The out value stays null on every error return.
            testManager = null;

            // Makes the requested test current in the container. The returned object is what the
            // reference comparison below checks.
            var currentTest = JobViewModelsContainer.SetCurrentTest(testGuid, testCategoryGuid);

            // Finds the job's category whose id matches the current test's category.
            var testCategory = Job.TestCategories.FirstOrDefault(item => item.ObjectUniqueIdentifier.Equals(currentTest.TestCategoryGuid));

            // Re-entering the same test object reuses its manager and refreshes the existing
            // properties in place instead of calling ChangeTest. This path is taken only when a
            // manager is already registered for the category.
            if (ReferenceEquals(currentTest, _currentTest) && GetTestManager(testCategory) != null)
            {
                testManager = GetTestManager(testCategory);
                testManager.TestAttentionRequest = false;
                testManager.UpdateJobProperties(Job.ToJobProperties());

                CreateOrUpdateTestProperties(Job, currentTest.Test, testCategory, GetWorkspacePath(), testManager.TestProperties);
                _currentTest = currentTest;
                return Error.None;
            }
            else
            {
                // _currentTest is updated before the checks below, so a TestNotSupported result
                // still leaves this test as the current one.
                _currentTest = currentTest;
            }

            var workspacePath = GetWorkspacePath();
            // Passing null properties builds a fresh TestProperties object instead of updating the
            // manager's existing one.
            var properties = CreateOrUpdateTestProperties(Job, currentTest.Test, testCategory, workspacePath, null);

            if (properties == null)
            {
                // Returned when the job has no test identifier matching the test.
                return Error.TestNotSupported;
            }

            var manager = GetTestManager(testCategory);

            // A manager already exists for this category but the test object is different. The
            // manager is switched to the new test with the new properties.
            if (manager != null)
            {
                testManager = manager;
                testManager.UpdateJobProperties(Job.ToJobProperties());
                testManager.ChangeTest(currentTest, properties);

                return Error.None;
            }

            var extensionProxy = _testExtensionContainer.GetTestExtension(testCategory);

            // Returned when no test extension is registered for the category.
            if (extensionProxy == null)
            {
                return Error.TestNotSupported;
            }

            var jobProperties = Job.ToJobProperties();
            var testExtensionTestInfo = new TestExtensionTestInfo(extensionProxy);
            
            // The new manager gets the JobManager, app states, job properties, workspace folder
            // and location. It is switched to the test and then registered, so later calls for the
            // same category reuse it.
            testManager = new TestManager(JobManager, testExtensionTestInfo,
                _appStates, jobProperties, workspacePath, _geolocation);
            testManager.ChangeTest(currentTest, properties);
            SetTestManager(testCategory, testManager);

            return Error.None;
        }

        /// <summary>
        /// Static so it can build properties without a loaded instance. Returns null when the job
        /// has no identifier for the test; otherwise it returns the passed properties or a new
        /// object.
        /// </summary>
        public static TestProperties CreateOrUpdateTestProperties(IJob job, ITest testObject,
            ITestCategory testCategory, string workspacePath, TestProperties currentProperties)
        {
            var testIdentifier = job.TestIdentifiers.FirstOrDefault((i) => i.ObjectUniqueIdentifier.Equals(testObject.TestIdentifier));

            if (testIdentifier == null)
            {
                return null;
            }

            // Existing properties are updated in place; otherwise the new object takes the test's
            // id as UniqueId. DisplayName is the identifier's aggregated text.
            var properties = currentProperties ?? new TestProperties() { UniqueId = testObject.ObjectUniqueIdentifier };
            properties.DisplayName = testIdentifier.AggregatedIdentifier;
            // Each custom identifier becomes a (display name, value) pair, kept in the
            // identifier's own order.
            var list = testIdentifier
                .CustomIdentifiers.Select(
                    (customIdentifier) =>
                        new KeyValuePair<string, string>(customIdentifier.DisplayName,
                            customIdentifier.Value))
                .ToList();

            var userComment = testObject.Comment;

            // A non-empty test comment is appended after the custom identifiers under the key
            // "Comment".
            if (userComment != null && userComment.Comment != string.Empty)
            {
                list.Add(new KeyValuePair<string, string>("Comment", userComment.Comment));
            }

            properties.Identifiers = list;

            properties.TestType = new TestType(testCategory.Type);
            properties.SubTestType = new SubTestType(testCategory.SubType);

            var configurationFiles = new List<IConfigurationFile>();
            // The job's configuration files come first, followed by the test's own files.
            configurationFiles.AddRange(job.ConfigurationFiles);
            configurationFiles.AddRange(testObject.ConfigurationFiles);
            properties.InputFiles = SDKTypeConverter.GetTestInputFiles(configurationFiles, job.ObjectUniqueIdentifier);

            // A null conversion result is replaced with an empty list, so InputFiles is never null
            // on return.
            if (properties.InputFiles == null)
            {
                properties.InputFiles = new List<TestInputFile>();
            }

            properties.Results = GetResult(testObject, workspacePath);

            return properties;
        }

        private string GetWorkspacePath()
        {
            return GetWorkspacePath(Job);
        }

        public static string GetWorkspacePath(IJob job)
        {
            // Builds the job folder, then a subfolder named after the job's id, then the test
            // result folder inside it.
            var workspacePath = System.IO.Path.Combine(
                System.IO.Path.Combine(Utility.GetJobFolderPath(), job.ObjectUniqueIdentifier.ToString()),
                CommonUtils.TestResultFolder);

            try
            {
                if (!Directory.Exists(workspacePath))
                {
                    Directory.CreateDirectory(workspacePath);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return string.Empty;
            }

            return workspacePath;
        }

        /// <summary>
        /// Builds the earlier result for a test. A None verdict (not done) yields NotApplicable with
        /// completion status Error and no files. Any other verdict counts as Done. Only the last
        /// result file is attached, and only if it exists under the workspace folder.
        /// </summary>
        private static TestResults GetResult(ITest testObject, string workspacePath)
        {
            // The verdict is converted before the None check, but it is used only when the test
            // has a verdict.
            var verdict = SDKTypeConverter.GetVerdictFromTest(testObject.Verdict);

            var results = new TestResults() { Verdict = Verdict.NA, CompletionStatus = CompletionStatus.Error, Files = new List<TestFile>() };

            if (testObject.Verdict == TestVerdict.None)
            {
                return results;
            }

            results.Verdict = verdict;
            results.CompletionStatus = CompletionStatus.Completed;

            var resultFiles = testObject.Results;
            if (resultFiles == null || string.IsNullOrEmpty(workspacePath))
            {
                return results;
            }

            var resultFile = resultFiles.LastOrDefault();

            if (resultFile == null || string.IsNullOrEmpty(resultFile.FileName))
            {
                return results;
            }

            // The result id is recorded even when the file is missing on disk; only the file entry
            // depends on File.Exists.
            results.TfsResultId = resultFile.ObjectUniqueIdentifier;

            var path = System.IO.Path.Combine(workspacePath, resultFile.FileName);
            if (File.Exists(path))
            {
                results.Files.Add(new TestFile() { FilePath = path });
            }

            return results;
        }

        private void JobManager_JobEntityDeleted(object sender, EventArgs<List<ISynchroObject>> e)
        {
            // Each deleted entity of a known kind is logged with its id and a descriptive field.
            // Other kinds are skipped.
            foreach (var item in e.Data)
            {
                if (item is ITestIdentifier)
                {
                    var ti = item as ITestIdentifier;
                    Log.LogDebug(this, string.Format("JobManager_JobEntityDeleted: TestIdentifier:{0}, {1}",
                        ti.AggregatedIdentifier, ti.ObjectUniqueIdentifier));
                }

                else if (item is ITest)
                {
                    var test = item as ITest;
                    Log.LogDebug(this, string.Format("JobManager_JobEntityDeleted: Test:{0}, TID:{1}",
                        test.ObjectUniqueIdentifier, test.TestIdentifier));
                }

                else if (item is ITestCategory)
                {
                    var category = item as ITestCategory;
                    Log.LogDebug(this, string.Format("JobManager_JobEntityDeleted: Test:{0}, TID:{1}",
                        category.ObjectUniqueIdentifier, category.DisplayName));
                }
                else if (item is ITestAttachmentFile)
                {
                    var category = item as ITestAttachmentFile;
                    Log.LogDebug(this, string.Format("JobManager_JobEntityDeleted: Test:{0}, TID:{1}",
                        category.ObjectUniqueIdentifier, category.FileName));
                }
            }

            // Lines are rebuilt only when a test, category or attachment file was deleted.
            // Deleting only test identifiers just gets logged here.
            if (e.Data.Any(x => x is ITest || x is ITestCategory || x is ITestAttachmentFile))
            {
                Log.LogDebug(this, "Reloading TestsList");
                RefreshData();
            }
        }

        public void DeleteIdentifier(Guid identifierGuid)
        {
            JobManager.JobOperations.DeleteTestIdentifier(identifierGuid);
            // Reloads explicitly, because the deletion handler does not reload when only
            // identifiers are deleted.
            RefreshData();
        }

        public void RefreshData()
        {
            // The container is unloaded first; the lines are then rebuilt from the current Job and
            // set through Lines, which raises its change notification.
            JobViewModelsContainer.Unload();

            Lines = JobViewModelsContainer.GetTestLinesViewModel(Job);
            // The tests count is the number of test identifiers in the job, not the number of test
            // objects.
            JobViewModelsContainer.GetJobStatus().TestsCount = Job.TestIdentifiers.Count();
        }

        public string GetAbreviatedJobName()
        {
            // Uses a default limit of 10 characters.
            return GetAbreviatedJobName(10);
        }

        public string GetAbreviatedJobName(int length)
        {
            // Traces with length 10: "Inspection" (10 characters) is returned as is, and
            // "InspectionA" becomes "Inspection...".
            if (JobName.Length <= length)
            {
                return JobName;
            }

            return JobName.Substring(0, length) + @"...";
        }

        public bool CanDelete()
        {
            // Loads the job if needed, so calling this acquires a JobManager that stays held until
            // Unload.
            this.Load();
            var author = this.Job.Author;

            // Jobs without an author, and jobs that are not of the Management type, can always be
            // deleted.
            if (author == null || this.Job.JobType != JobType.Management)
            {
                return true;
            }

            // A Management job with an author can be deleted only by that author. User ids are
            // compared case-insensitively with invariant culture.
            return this._authentication.CurrentLoginUser.UserId.Equals(author.UserId,
                StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
