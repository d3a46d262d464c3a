/*
 * Value sets used by the job model, its sync process and its events. SynchroState is the only
 * flags enum, and several enums hold a single member.
 */
using System;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// What the job manager and its persistency are doing with a job.
    /// </summary>
    [Flags]
    public enum SynchroState
    {
        /// <summary>
        /// Each member is a distinct power of two, so states combine with |; for example, SyncDown
        /// | SyncUp is 24. None is zero, and HasFlag(None) is true for any value, so test for None
        /// with ==.
        /// </summary>
        None = 0,
        SynchroReadInProgress = 1,
        SynchroWriteInProgress = 2,
        NotActive = 4,
        SyncDown = 8,
        SyncUp = 16,
        ItemSync = 32,
        FatalError = 64,
        UserAuthenticationFailed = 128,
        InconsistentTestData = 256,
        DatabaseIntegrityError = 512
    }

    public enum SynchroLevel
    {
        None,
        DownUpMirror,
        OnDemand
    }

    public enum JobType
    {
        New,
        InTransit,
        Local,
        Shared,
        AsTemplate,
        Completed,
        Management
    }

    public enum JobStatus
    {
        None
    }

    public enum JobCategory
    {
        Active,
        Blank,
        Completed,
        Finalized,
        JobPeriodicallyCompleted,
        JobPeriodicallyLocalTemplate,
        JobTemplate,
        Personalized,
        Template,
        Test,
        ZalronexConsumer,
        Remote
    }

    /// <summary>
    /// Job.GetJobSummary always sets JobUpdated.
    /// </summary>
    public enum JobSummaryState
    {
        JobAdded,
        JobDeleted,
        JobUpdated
    }

    public enum TestExecutionOrder
    {
        Unknown
    }

    public enum GeneralPropertyCategory
    {
        BasicInfo,
        Custom,
        Standard,
        General,
        GENERAL_PROPERTY_CATEGORY_USER_DEFINED
    }

    /// <summary>
    /// Constraint of a predefined value of a general property.
    /// </summary>
    public enum Constraint
    {
        None
    }

    /// <summary>
    /// Job.VerdictGroup maps these verdicts to the pass, fail, undone and unknown counts, and any
    /// member it does not list counts as unknown.
    /// </summary>
    public enum TestVerdict
    {
        None,
        Good,
        Bad,
        Issue,
        NA,
        Success,
        NotTight,
        Failed,
        Passed,
        NotDone,
        ToBeVerified,
        Unknown,
        NotExecuted
    }

    public enum GeoLocationError
    {
        None,
        FeatureNotSupported,
        FeatureNotEnabled,
        PermissionError,
        Undefined
    }

    /// <summary>
    /// The operator slot a user is assigned to in a job.
    /// </summary>
    public enum Operator
    {
        /// <summary>
        /// Assignee.Operator is a Guid, not this enum.
        /// </summary>
        A,
        B,
        Technician
    }

    public enum VerificationStatus
    {
        None
    }

    public enum ServerPersistencyErrorReason
    {
        Unknown,
        SocketException
    }
}
