/*
 * Contracts through which the application works on jobs. IJobManager holds one job and exposes its
 * synchronisation settings. It hands out job-wide operations and, by test id, the operations for a
 * single test, and raises events for deletions, result-upload progress, server sync, updates,
 * errors and download completion. File transfers take a callback that receives the transfer's
 * event arguments. Further contracts cover login and tokens, user display preferences, the input
 * of identifier generation, and the creation of new job elements.
 */
using System;
using System.Collections.Generic;
using Ralsanex.TestFlow.JobManager.Definitions.EventArguments;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// Works on one job: its elements, its tests and their synchronisation with the server.
    /// </summary>
    public interface IJobManager
    {
        IJob Job { get; }

        IJobOperations JobOperations { get; }

        /// <summary>
        /// Changes to a single test go through the object returned for that test's id, not through
        /// JobOperations.
        /// </summary>
        ITestOperations GetTestOperationsFor(Guid testId);

        bool SynchroActive { get; set; }

        /// <summary>
        /// SynchroActive and SynchroLevel can be set by callers, while SynchroState can only be
        /// read.
        /// </summary>
        SynchroLevel SynchroLevel { get; set; }

        SynchroState SynchroState { get; }

        event EventHandler<EventArgs<List<ISynchroObject>>> JobEntityDeleted;

        /// <summary>
        /// The arguments carry the job name plus the uploaded and total counts of result files.
        /// </summary>
        event EventHandler<JobResultFileUploadProgressEventArgs> JobResultFileUploadProgressEvent;

        event EventHandler<EventArgs<bool>> JobSyncedToServer;

        event EventHandler<JobEntityChangeEventArg<ISynchroObject>> JobUpdated;

        event EventHandler<ExceptionEventArgs<Exception>> OnException;

        event EventHandler<JobDownloadCompletedEventArgs> OnJobComplete;

        /// <summary>
        /// A plain Action rather than an EventHandler, so subscribers receive neither sender nor
        /// arguments.
        /// </summary>
        event Action TestListTransactionCompleted;
    }

    public interface IJobOperations
    {
        void AssignOperator(IUser user, Operator operatorType);

        /// <summary>
        /// The callback receives the upload's FileUploadEventArgs wrapped in
        /// JobAttachmentFileUploadEventArgs.
        /// </summary>
        void AddJobAttachments(IAttachmentFile attachmentFile, Action<JobAttachmentFileUploadEventArgs> callBack);

        void AddTestCategory(ITestCategory testCategory);

        void AddTestIdentifier(List<ITestIdentifier> testIdentifiers, List<ITest> tests);

        void AddUserComments(IUserComment userComment);

        /// <summary>
        /// Returns a bool, unlike DeleteTestIdentifier, so the caller gets an outcome for the
        /// removal.
        /// </summary>
        bool DeleteAttachments(Guid attachmentId);

        void DeleteTestIdentifier(Guid testIdentifierId);

        void DownloadAttachments(IAttachmentFile attachmentFile, Action<FileDownloadEventArgs> callBack);

        void DownloadConfiguration(IConfigurationFile configurationFile, Action<FileDownloadEventArgs> callBack);

        string GetLocalPersistencyPath();

        bool UpdateGeneralPropertyValue(Guid generalPropertyId, string value);

        void UpdateJobCategory(JobCategory jobCategory);

        void UpdateUserComments(Guid commentId, string comment, string predefinedComment);

        /// <summary>
        /// Two clone overloads. One takes only the new name. The other also takes a comment and
        /// general properties as a string-to-string dictionary.
        /// </summary>
        IJob CloneJob(string name);

        IJob CloneJob(string name, string comment, Dictionary<string, string> generalProperties);
    }

    public interface ITestOperations
    {
        ITest Test { get; }

        void UpdateGeolocation(Geolocation geolocation);

        /// <summary>
        /// Two verdict overloads. This one returns a bool. The other accepts an optional
        /// acquisition time and returns nothing.
        /// </summary>
        bool UpdateTestVerdict(TestVerdict verdict);

        void UpdateTestVerdict(TestVerdict verdict, DateTime? acquisitionTime);

        void AddResult(IResultFile resultFile, Action<ResultFileUploadEventArgs> callBack);

        void UpdateUserComments(Guid commentId, string comment, string predefinedComment);

        void AddUserComments(ITestUserComment userComment);

        void AddTestAttachment(ITestAttachmentFile attachmentFile, Action<TestAttachmentFileUploadEventArgs> callBack);

        bool DeleteTestAttachment(Guid attachmentId);

        void DownloadTestAttachment(ITestAttachmentFile attachmentFile, Action<FileDownloadEventArgs> callBack);
    }

    public interface IUserAuthentication
    {
        event EventHandler<EventArgs<IUser>> UserReLoginRequire;

        event EventHandler<EventArgs> TokenRefreshed;

        IUser CurrentLoginUser { get; }

        string ServerSessionToken { get; }

        string AccessToken { get; }

        string LoginFailedReason { get; }

        IEnumerable<ITenant> GetAccounts(string user, string password);

        /// <summary>
        /// Takes the tenant chosen from GetAccounts together with the credentials and a client
        /// name. LoginFailedReason is the separate member that exposes a reason text.
        /// </summary>
        bool LogIn(ITenant tenant, string userId, string password, string clientName, bool accountCheck);

        bool LogOut();

        bool IsLoggedIn();
    }

    public interface IUserPreferences
    {
        string DistanceUnit { get; set; }

        bool IsMetricSelected();

        bool LocalReport { get; set; }

        bool OperatorAUnAssignedJobs { get; set; }

        bool OperatorBUnAssignedJobs { get; set; }
    }

    /// <summary>
    /// One part of a generated test identifier: a name and a range of values.
    /// </summary>
    public interface IIdentifierGeneratorInput
    {
        Guid UniqueObjectId { get; }

        string Name { get; }

        string From { get; }

        string To { get; }

        string Separator { get; }
    }

    /// <summary>
    /// Creates the job elements the application makes.
    /// </summary>
    public interface IJobEntityFactory
    {
        /// <summary>
        /// JobEntityFactory implements this contract. Its CreateNewJob adds the name as a general
        /// property unless the given list already holds one under the name key.
        /// </summary>
        IJob CreateNewJob(string name, List<IGeneralProperty> generalProperties);

        ITest CreateNewTest(Guid categoryId, Guid identifierId);

        IResultFile CreateResultFile(string path);

        ITestCategory CreateTestCategory(string displayName, string type, string subType);

        IAttachmentFile CreateAttachmentFile(string path);

        ITestAttachmentFile CreateTestAttachmentFile(string path);

        IGeneralProperty CreateGeneralProperty(string name, string value, bool visible, GeneralPropertyCategory category);

        IPredefinedComment CreatePredefinedComment(string comment, string category);

        ITestUserComment CreateTestUserComment(string comment, string predefinedComment);

        IUserComment CreateUserComment(string comment, string predefinedComment);

        IUser CreateUser(string userId, string firstName, string lastName, string accountName);
    }
}
