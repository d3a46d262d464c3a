/*
 * Pairs each entity's read-only interface with an Internal interface that redeclares the same
 * members with setters using new, so one property in a class satisfies both. Callers of the read
 * side get sequences and getters, while the write side gets Lists and setters over the same data.
 * Test-level files and comments combine the shared file or comment shape with ITestEntity for
 * their TestId, and ITestInternal adds IEntityHistory.
 */
using System;
using System.Collections.Generic;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// A job element whose changes are synchronised with the server. State 0 means synced,
    /// any other value means changed on the device (dirty).
    /// </summary>
    public interface ISynchroObject
    {
        Guid ObjectUniqueIdentifier { get; }

        DateTime TimeStamp { get; }

        /// <summary>
        /// Byte-sized and settable only through ISynchroObjectInternal. Job.IsJobSynced hands whole
        /// objects to SyncObjectState.IsDirty rather than reading this value directly.
        /// </summary>
        byte State { get; }

        bool IsCopyForSync { get; }

        bool IsDeleted { get; }

        string VersionInCompatibleFields { get; }
    }

    /// <summary>
    /// Write side of <see cref="ISynchroObject"/>, used by the job manager and its persistency.
    /// </summary>
    public interface ISynchroObjectInternal : ISynchroObject
    {
        /// <summary>
        /// Each new member hides the getter of the same name. A class with a single public property
        /// implements both, whereas separate explicit implementations could make the two sides
        /// return different values.
        /// </summary>
        new Guid ObjectUniqueIdentifier { get; set; }

        new DateTime TimeStamp { get; set; }

        new byte State { get; set; }

        new bool IsCopyForSync { get; set; }

        new bool IsDeleted { get; set; }

        new string VersionInCompatibleFields { get; set; }
    }

    /// <summary>
    /// The Copy implementations in these definitions are shallow clones: each copy gets its own
    /// list, but the list's elements are shared.
    /// </summary>
    public interface ICopy<T>
    {
        T Copy();
    }

    /// <summary>
    /// Guid of the test an entity belongs to. Only the Internal variants of test files and comments
    /// let it be set.
    /// </summary>
    public interface ITestEntity
    {
        Guid TestId { get; }
    }

    /// <summary>
    /// Unlike the read interfaces, the setters here are public, so any holder of an IEntityHistory
    /// can mark an entity as history.
    /// </summary>
    public interface IEntityHistory
    {
        Guid HistoryId { get; set; }

        bool IsHistory { get; set; }
    }

    public interface ITenant
    {
        string AccountName { get; set; }

        /// <summary>
        /// AccountName is settable on this read interface, while AccountDisplayName is not.
        /// </summary>
        string AccountDisplayName { get; }
    }

    public interface IUser : ISynchroObject
    {
        string UserId { get; }

        string FirstName { get; }

        string LastName { get; }

        string IAMToken { get; }

        string ServerSessionToken { get; }

        ITenant Tenant { get; }

        /// <summary>
        /// UserBasicInformation returns false for null or empty input. Otherwise it compares the
        /// trimmed name with UserId, ignoring case, and GetOperatorName returns UserId. Example: "
        /// u42 " matches UserId "U42".
        /// </summary>
        bool IsOperator(string operatorName);

        string GetOperatorName();
    }

    /// <summary>
    /// Adds one Guid to a user. This Operator property is a Guid and is not the Operator enum.
    /// </summary>
    public interface IAssignee : IUser
    {
        /// <summary>
        /// Id of the general property of the operator slot the user is assigned to.
        /// </summary>
        Guid Operator { get; }
    }

    /// <summary>
    /// Only the names, user id and Operator become writable here. Tokens and Tenant stay read-only
    /// through this interface, which also brings the ISynchroObjectInternal setters.
    /// </summary>
    public interface IAssigneeInternal : IAssignee, ISynchroObjectInternal
    {
        new string UserId { get; set; }

        new string FirstName { get; set; }

        new string LastName { get; set; }

        new Guid Operator { get; set; }
    }

    /// <summary>
    /// Not an ISynchroObject, so it has no State or IsDeleted.
    /// </summary>
    public interface IPredefinedValue
    {
        Guid ObjectUniqueIdentifier { get; }

        string Value { get; }

        Constraint Constraint { get; }
    }

    public interface IPredefinedValueInternal : IPredefinedValue
    {
        new Guid ObjectUniqueIdentifier { get; set; }

        new string Value { get; set; }

        new Constraint Constraint { get; set; }

        /// <summary>
        /// Present only on the write side; the read interface exposes no version field.
        /// </summary>
        string VersionInCompatibleFields { get; set; }
    }

    public interface IGeneralProperty : ISynchroObject
    {
        string DisplayName { get; }

        string Value { get; }

        GeneralPropertyCategory Category { get; }

        bool Visible { get; }

        int Order { get; }

        bool IsEditEnable { get; }

        /// <summary>
        /// Returned as a List even on the read side, so holders of an IGeneralProperty can change
        /// the list's contents.
        /// </summary>
        List<IPredefinedValue> PredefinedValues { get; }
    }

    public interface IGeneralPropertyInternal : IGeneralProperty, ISynchroObjectInternal
    {
        new string DisplayName { get; set; }

        new string Value { get; set; }

        new GeneralPropertyCategory Category { get; set; }

        new bool Visible { get; set; }

        new int Order { get; set; }

        new bool IsEditEnable { get; set; }

        new List<IPredefinedValue> PredefinedValues { get; set; }
    }

    public interface IPredefinedComment : ISynchroObject
    {
        string Category { get; }

        string Comment { get; }
    }

    public interface IPredefinedCommentInternal : IPredefinedComment, ISynchroObjectInternal
    {
        new string Category { get; set; }

        new string Comment { get; set; }
    }

    /// <summary>
    /// Has the same members as IAttachmentFile but is a separate type, so the two kinds of file
    /// cannot be mixed in one typed list.
    /// </summary>
    public interface IConfigurationFile : ISynchroObject
    {
        string FileLogicalName { get; }

        string FileName { get; }

        long FileSize { get; }
    }

    public interface IConfigurationFileInternal : IConfigurationFile, ISynchroObjectInternal
    {
        new string FileLogicalName { get; set; }

        new string FileName { get; set; }

        new long FileSize { get; set; }
    }

    public interface ITestConfigurationFile : IConfigurationFile, ITestEntity
    {
    }

    /// <summary>
    /// Joins the test-file read side with the general file write side and adds a TestId setter.
    /// </summary>
    public interface ITestConfigurationFileInternal : ITestConfigurationFile, IConfigurationFileInternal
    {
        new Guid TestId { get; set; }
    }

    public interface IAttachmentFile : ISynchroObject
    {
        string FileLogicalName { get; }

        string FileName { get; }

        long FileSize { get; }
    }

    public interface IAttachmentFileInternal : IAttachmentFile, ISynchroObjectInternal
    {
        new string FileLogicalName { get; set; }

        new string FileName { get; set; }

        new long FileSize { get; set; }
    }

    public interface ITestAttachmentFile : IAttachmentFile, ITestEntity
    {
    }

    public interface ITestAttachmentFileInternal : ITestAttachmentFile, IAttachmentFileInternal
    {
        new Guid TestId { get; set; }
    }

    /// <summary>
    /// Comment and PredefinedComment are separate texts; Job.GetJobSummary copies both from the
    /// first live comment.
    /// </summary>
    public interface IUserComment : ISynchroObject
    {
        string Comment { get; }

        string PredefinedComment { get; }

        IUser AddedBy { get; }
    }

    public interface IUserCommentInternal : IUserComment, ISynchroObjectInternal
    {
        new string Comment { get; set; }

        new string PredefinedComment { get; set; }

        new IUser AddedBy { get; set; }
    }

    public interface ITestUserComment : IUserComment, ITestEntity
    {
    }

    public interface ITestUserCommentInternal : ITestUserComment, IUserCommentInternal
    {
        new Guid TestId { get; set; }
    }

    public interface ITestCategory : ISynchroObject
    {
        string DisplayName { get; }

        string Type { get; }

        string SubType { get; }

        Guid PreviousObjectUniqueIdentifier { get; }

        Guid NextObjectUniqueIdentifier { get; }
    }

    public interface ITestCategoryInternal : ITestCategory, ISynchroObjectInternal
    {
        new string DisplayName { get; set; }

        new string Type { get; set; }

        new string SubType { get; set; }

        new Guid PreviousObjectUniqueIdentifier { get; set; }

        new Guid NextObjectUniqueIdentifier { get; set; }
    }

    /// <summary>
    /// Like IPredefinedValue, it has no sync state, and its version field exists only on the
    /// Internal side.
    /// </summary>
    public interface ICustomIdentifier
    {
        Guid ObjectUniqueIdentifier { get; }

        string DisplayName { get; }

        string Value { get; }
    }

    public interface ICustomIdentifierInternal : ICustomIdentifier
    {
        new Guid ObjectUniqueIdentifier { get; set; }

        new string DisplayName { get; set; }

        new string Value { get; set; }

        string VersionInCompatibleFields { get; set; }
    }

    /// <summary>
    /// RowNr is a long, and CustomIdentifiers is a sequence here, while the Internal side exposes a
    /// List.
    /// </summary>
    public interface ITestIdentifier : ISynchroObject
    {
        string AggregatedIdentifier { get; }

        long RowNr { get; }

        Guid PreviousObjectUniqueIdentifier { get; }

        Guid NextObjectUniqueIdentifier { get; }

        string GroupId { get; }

        IEnumerable<ICustomIdentifier> CustomIdentifiers { get; }
    }

    public interface ITestIdentifierInternal : ITestIdentifier, ISynchroObjectInternal
    {
        new string AggregatedIdentifier { get; set; }

        new long RowNr { get; set; }

        new Guid PreviousObjectUniqueIdentifier { get; set; }

        new Guid NextObjectUniqueIdentifier { get; set; }

        new string GroupId { get; set; }

        new List<ICustomIdentifier> CustomIdentifiers { get; set; }
    }

    public interface IResultFile : ISynchroObject
    {
        string FileName { get; }
    }

    /// <summary>
    /// IsHistory is declared directly here rather than through IEntityHistory, so a result file has
    /// no HistoryId.
    /// </summary>
    public interface IResultFileInternal : IResultFile, ISynchroObjectInternal
    {
        new string FileName { get; set; }

        bool IsHistory { get; set; }
    }

    public interface ITest : ISynchroObject
    {
        /// <summary>
        /// Category and identifier are Guids, not entity references.
        /// </summary>
        Guid TestCategory { get; }

        Guid TestIdentifier { get; }

        DateTime AcquisitionTime { get; }

        string ExecutedBy { get; }

        TestVerdict Verdict { get; }

        Geolocation Geolocation { get; }

        IEnumerable<IResultFile> Results { get; }

        IEnumerable<ITestConfigurationFile> ConfigurationFiles { get; }

        ITestUserComment Comment { get; }

        IEnumerable<ITestAttachmentFile> AttachmentFiles { get; }
    }

    /// <summary>
    /// Adds IEntityHistory on top of the write side, so tests carry HistoryId and IsHistory.
    /// </summary>
    public interface ITestInternal : ITest, ISynchroObjectInternal, IEntityHistory
    {
        new Guid TestCategory { get; set; }

        new Guid TestIdentifier { get; set; }

        new DateTime AcquisitionTime { get; set; }

        new string ExecutedBy { get; set; }

        new TestVerdict Verdict { get; set; }

        new Geolocation Geolocation { get; set; }

        new List<IResultFile> Results { get; set; }

        new List<ITestConfigurationFile> ConfigurationFiles { get; set; }

        new ITestUserComment Comment { get; set; }

        new List<ITestAttachmentFile> AttachmentFiles { get; set; }
    }

    /// <summary>
    /// GeneralProperties, TestCategories and Tests are JobEntityCollection getters with no setters
    /// on both sides. The other lists are sequences here and Lists on IJobInternal.
    /// </summary>
    public interface IJob : ISynchroObject
    {
        string CreatorApp { get; }

        string Description { get; }

        IUser Author { get; }

        DateTime CreationDate { get; }

        string Version { get; }

        JobStatus JobStatus { get; }

        JobType JobType { get; }

        JobCategory JobCategory { get; }

        Guid SourceJobObjectUniqueIdentifier { get; }

        string SourceJobName { get; }

        TestExecutionOrder TestExecutionOrder { get; }

        JobEntityCollection<IGeneralProperty> GeneralProperties { get; }

        IEnumerable<IAssignee> Assignees { get; }

        IEnumerable<IAttachmentFile> Attachments { get; }

        IEnumerable<IConfigurationFile> ConfigurationFiles { get; }

        IEnumerable<IPredefinedComment> PredefinedComments { get; }

        JobEntityCollection<ITestCategory> TestCategories { get; }

        IEnumerable<IUserComment> Comments { get; }

        /// <summary>
        /// Typed as an IList, so callers get indexing; Job backs it with
        /// MasterTestIdentifiers.MasterItems.
        /// </summary>
        IList<ITestIdentifier> TestIdentifiers { get; }

        JobEntityCollection<ITest> Tests { get; }
    }

    public interface IJobInternal : IJob, ISynchroObjectInternal
    {
        new string CreatorApp { get; set; }

        new string Description { get; set; }

        new IUser Author { get; set; }

        new DateTime CreationDate { get; set; }

        new string Version { get; set; }

        new JobStatus JobStatus { get; set; }

        new JobType JobType { get; set; }

        new JobCategory JobCategory { get; set; }

        new Guid SourceJobObjectUniqueIdentifier { get; set; }

        new string SourceJobName { get; set; }

        new TestExecutionOrder TestExecutionOrder { get; set; }

        new List<IAssignee> Assignees { get; set; }

        new List<IAttachmentFile> Attachments { get; set; }

        new List<IConfigurationFile> ConfigurationFiles { get; set; }

        new List<IPredefinedComment> PredefinedComments { get; set; }

        new List<IUserComment> Comments { get; set; }

        /// <summary>
        /// Only the write side sees the collection behind TestIdentifiers.
        /// </summary>
        JobEntityCollection<ITestIdentifier> MasterTestIdentifiers { get; }

        /// <summary>
        /// Job passes the loader on to its test history collection and does not call it itself.
        /// </summary>
        void RegisterTestHistoryDelayLoading(Func<List<ITest>> loader);

        bool HasValidJob { get; set; }

        /// <summary>
        /// True only when no entity is dirty, counting the job, its lists and each test's results,
        /// files and comment.
        /// </summary>
        bool IsJobSynced { get; }

        /// <summary>
        /// Builds a new summary on each call; counts, flags and LastUpdated are fixed at that
        /// moment.
        /// </summary>
        IJobSummary GetJobSummary();
    }

    /// <summary>
    /// Every member except JobName is settable, and Copy comes from ICopy.
    /// </summary>
    public interface IJobSummary : ICopy<IJobSummary>
    {
        Guid JobId { get; set; }

        /// <summary>
        /// Value of the general property "Job".
        /// </summary>
        string JobName { get; }

        JobSummaryState JobSummaryState { get; set; }

        string CreatorApp { get; set; }

        int PassTests { get; set; }

        int FailTests { get; set; }

        int UnknownTests { get; set; }

        int UndoneTests { get; set; }

        bool IsCommentsAvailable { get; set; }

        bool IsAttachmentAvailable { get; set; }

        bool IsDeleted { get; set; }

        bool IsSynced { get; set; }

        /// <summary>
        /// Job.GetJobSummary fills this with DateTime.UtcNow.Ticks, which counts 100-nanosecond
        /// ticks, at build time.
        /// </summary>
        long LastUpdated { get; set; }

        JobType JobType { get; set; }

        JobCategory JobCategory { get; set; }

        DateTime CreationDate { get; set; }

        string UserComment { get; set; }

        string PredefinedComment { get; set; }

        List<IGeneralProperty> GeneralProperties { get; set; }
    }
}
