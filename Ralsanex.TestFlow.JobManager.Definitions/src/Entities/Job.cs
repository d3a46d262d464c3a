/*
 * Models one job as a tree of synchronised entities and derives two views from it. IsJobSynced
 * flattens the job, its lists and each test's results, files and comment into one list, then asks
 * SyncObjectState.IsDirty about each non-null entry. GetJobSummary builds a LocalJobSummary from
 * the non-deleted tests, comments, attachments and general properties, and VerdictGroup sorts each
 * test into one of four groups. Test history is a separate collection whose items come from a
 * loader registered through RegisterTestHistoryDelayLoading.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// A field-test job with its properties, categories, identifiers, tests, comments and files.
    /// The job name is the value of its general property "Job".
    /// </summary>
    public class Job : SynchroObject, IJobInternal
    {
        /// <summary>
        /// LocalJobSummary.JobName compares this key exactly, case included, against a general
        /// property's DisplayName.
        /// </summary>
        public const string JobNamePropertyKey = "Job";

        /// <summary>
        /// These values are only compared with VerdictGroup's return values inside this class, so
        /// they need only be distinct.
        /// </summary>
        private const int PassGroup = 0, FailGroup = 1, UndoneGroup = 2, UnknownGroup = 3;

        /// <summary>
        /// TestHistory hands out this collection itself rather than a copy. Its items come from
        /// whatever loader RegisterTestHistoryDelayLoading passes on.
        /// </summary>
        private JobEntityCollection<ITest> testHistory = new JobEntityCollection<ITest>();

        public string CreatorApp { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public IUser Author { get; set; }

        public DateTime CreationDate { get; set; }

        public string Version { get; set; } = string.Empty;

        public JobStatus JobStatus { get; set; }

        public JobType JobType { get; set; }

        public JobCategory JobCategory { get; set; }

        public Guid SourceJobObjectUniqueIdentifier { get; set; }

        public string SourceJobName { get; set; } = string.Empty;

        public TestExecutionOrder TestExecutionOrder { get; set; }

        public JobEntityCollection<IGeneralProperty> GeneralProperties { get; } = new JobEntityCollection<IGeneralProperty>();

        public List<IAssignee> Assignees { get; set; } = new List<IAssignee>();

        public List<IAttachmentFile> Attachments { get; set; } = new List<IAttachmentFile>();

        public List<IConfigurationFile> ConfigurationFiles { get; set; } = new List<IConfigurationFile>();

        public List<IPredefinedComment> PredefinedComments { get; set; } = new List<IPredefinedComment>();

        public JobEntityCollection<ITestCategory> TestCategories { get; } = new JobEntityCollection<ITestCategory>();

        public List<IUserComment> Comments { get; set; } = new List<IUserComment>();

        public JobEntityCollection<ITestIdentifier> MasterTestIdentifiers { get; } = new JobEntityCollection<ITestIdentifier>();

        /// <summary>
        /// Read from MasterTestIdentifiers.MasterItems on each access; no separate list is kept
        /// here.
        /// </summary>
        public IList<ITestIdentifier> TestIdentifiers => MasterTestIdentifiers.MasterItems;

        public JobEntityCollection<ITest> Tests { get; } = new JobEntityCollection<ITest>();

        /// <summary>
        /// The archived copies of tests, read on first use.
        /// </summary>
        public IEnumerable<ITest> TestHistory => testHistory;

        public bool HasValidJob { get; set; }

        /// <summary>
        /// The IJob members below hand out the same List instances as sequences. Because they read
        /// the settable properties each time, a newly assigned list is seen on the next read
        /// through IJob.
        /// </summary>
        IEnumerable<IAssignee> IJob.Assignees => Assignees;

        IEnumerable<IAttachmentFile> IJob.Attachments => Attachments;

        IEnumerable<IConfigurationFile> IJob.ConfigurationFiles => ConfigurationFiles;

        IEnumerable<IPredefinedComment> IJob.PredefinedComments => PredefinedComments;

        IEnumerable<IUserComment> IJob.Comments => Comments;

        public void RegisterTestHistoryDelayLoading(Func<List<ITest>> loader)
        {
            testHistory.RegisterDelayLoading(loader);
        }

        /// <summary>
        /// True when neither the job nor any of its elements has a change the server does not have.
        /// </summary>
        public bool IsJobSynced
        {
            get
            {
                // The job itself is included, so a change on the job alone makes the result false.
                var elements = new List<ISynchroObject> { this };
                elements.AddRange(GeneralProperties);
                elements.AddRange(Assignees);
                elements.AddRange(Attachments);
                elements.AddRange(ConfigurationFiles);
                elements.AddRange(PredefinedComments);
                elements.AddRange(TestCategories);
                elements.AddRange(Comments);
                elements.AddRange(MasterTestIdentifiers);
                // Tests are walked one level deeper: each test, then its results, configuration
                // files, attachment files and optional comment. Deleted items are not filtered out
                // here, so a deleted entity is still handed to the dirty check.
                foreach (var test in Tests)
                {
                    elements.Add(test);
                    elements.AddRange(test.Results);
                    elements.AddRange(test.ConfigurationFiles);
                    elements.AddRange(test.AttachmentFiles);
                    if (test.Comment != null)
                        elements.Add(test.Comment);
                }
                // Null entries are dropped before SyncObjectState.IsDirty sees them. Any stops at
                // the first dirty entity, and the property returns the negation of that result.
                return !elements.Where(element => element != null).Any(SyncObjectState.IsDirty);
            }
        }

        /// <summary>
        /// The job-list line of this job: counts of tests by verdict, the first comment, flags.
        /// </summary>
        public IJobSummary GetJobSummary()
        {
            // Deleted tests are left out of every count, so the four counts add up to the number
            // of non-deleted tests. Example: live tests with verdicts Good, Failed, Issue and
            // None, plus one deleted Passed test, give Pass 1, Fail 1, Unknown 1 and Undone 1.
            var tests = Tests.Where(test => !test.IsDeleted).ToList();
            // The first non-deleted comment in list order supplies both comment texts and the
            // IsCommentsAvailable flag. When there is none, both texts are empty.
            var comment = Comments.FirstOrDefault(c => !c.IsDeleted);
            // Unlike IsJobSynced, IsSynced here checks only the job entity and not its elements.
            // LastUpdated is the build time in UTC ticks, not a job time stamp.
            return new LocalJobSummary
            {
                JobId = ObjectUniqueIdentifier,
                JobSummaryState = JobSummaryState.JobUpdated,
                CreatorApp = CreatorApp,
                PassTests = tests.Count(test => VerdictGroup(test.Verdict) == PassGroup),
                FailTests = tests.Count(test => VerdictGroup(test.Verdict) == FailGroup),
                UndoneTests = tests.Count(test => VerdictGroup(test.Verdict) == UndoneGroup),
                UnknownTests = tests.Count(test => VerdictGroup(test.Verdict) == UnknownGroup),
                IsCommentsAvailable = comment != null,
                IsAttachmentAvailable = Attachments.Any(a => !a.IsDeleted),
                IsDeleted = IsDeleted,
                IsSynced = !SyncObjectState.IsDirty(this),
                LastUpdated = DateTime.UtcNow.Ticks,
                JobType = JobType,
                JobCategory = JobCategory,
                CreationDate = CreationDate,
                UserComment = comment?.Comment ?? string.Empty,
                PredefinedComment = comment?.PredefinedComment ?? string.Empty,
                GeneralProperties = GeneralProperties.Where(p => !p.IsDeleted).ToList()
            };
        }
    
        /// <summary>
        /// Pass: Good, Success, Passed. Fail: Bad, Failed. Undone: no verdict yet (None, NotDone,
        /// NotExecuted). Unknown: every other verdict.
        /// </summary>
        private static int VerdictGroup(TestVerdict verdict)
        {
            // Issue, NA, NotTight, ToBeVerified and Unknown fall to the default branch, as does
            // any integer outside the enum.
            switch (verdict)
            {
                case TestVerdict.Good:
                case TestVerdict.Success:
                case TestVerdict.Passed:
                    return PassGroup;
                case TestVerdict.Bad:
                case TestVerdict.Failed:
                    return FailGroup;
                case TestVerdict.None:
                case TestVerdict.NotDone:
                case TestVerdict.NotExecuted:
                    return UndoneGroup;
                default:
                    return UnknownGroup;
            }
        }
    }
}
