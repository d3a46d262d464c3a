/*
 * Builds job elements for two callers. The application methods route each new element through New,
 * fill its fields from the arguments, and for files take the name from the path and the size from
 * disk. CreateNewJob also builds an ordered general-property list with the job name in front and
 * merges it into the job. The persistency methods only construct bare instances, which the
 * database readers then fill. CreateUser is the one application method that skips New, so a user
 * gets an id but no time or state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// Creates the job elements. Elements the application makes get a new id, the current time
    /// and the dirty state (the server does not have them yet); the empty elements the
    /// persistency asks for are filled from its database.
    /// </summary>
    public class JobEntityFactory : IJobEntityFactory, IPersistencyJobEntityFactory
    {
        /// <summary>
        /// Mutates the given instance and returns it, so a caller can wrap a constructor and keep
        /// the concrete type for the remaining field assignments. The time is stored in UTC.
        /// </summary>
        private static T New<T>(T entity) where T : ISynchroObjectInternal
        {
            entity.ObjectUniqueIdentifier = Guid.NewGuid();
            entity.TimeStamp = DateTime.UtcNow;
            entity.State = SyncObjectState.Dirty;
            return entity;
        }

        /// <summary>
        /// A missing file gives size 0 instead of throwing. File.Exists is also false for a null or
        /// empty path, so those give 0 as well.
        /// </summary>
        private static long GetFileSize(string path)
        {
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        #region IJobEntityFactory

        /// <summary>
        /// A new job; its name is kept as the general property "Job", put first.
        /// </summary>
        public IJob CreateNewJob(string name, List<IGeneralProperty> generalProperties)
        {
            var job = New(new Job());
            // CreationDate reuses the TimeStamp that New just set, so both hold the same instant.
            job.CreationDate = job.TimeStamp;
            job.JobType = JobType.New;
            job.JobCategory = JobCategory.Active;
            var properties = new List<IGeneralProperty>();
            // The name property is added only when no caller property has the job-name key as
            // DisplayName. Example: name "A" with [Company] gives [name=A, Company]. With
            // [Company, name=B], the list stays as given, the job name is B and the argument "A"
            // is ignored.
            if (generalProperties == null || !generalProperties.Any(p => p.DisplayName == Job.JobNamePropertyKey))
                properties.Add(CreateGeneralProperty(Job.JobNamePropertyKey, name, true, GeneralPropertyCategory.BasicInfo));
            if (generalProperties != null)
                properties.AddRange(generalProperties);
            // Order is the list position, so a created name property gets 0 and the caller's
            // properties 1, 2, and so on. Items not implementing IGeneralPropertyInternal keep
            // whatever Order they had.
            for (int i = 0; i < properties.Count; i++)
            {
                if (properties[i] is IGeneralPropertyInternal property)
                    property.Order = i;
            }
            // Merge matches on ObjectUniqueIdentifier, so two entries sharing an id collapse into
            // one, the later replacing the earlier at its position.
            job.GeneralProperties.Merge(properties);
            return job;
        }

        public ITest CreateNewTest(Guid categoryId, Guid identifierId)
        {
            var test = New(new Test());
            test.TestCategory = categoryId;
            test.TestIdentifier = identifierId;
            // New tests start without a verdict.
            test.Verdict = TestVerdict.None;
            return test;
        }

        public IResultFile CreateResultFile(string path)
        {
            var resultFile = New(new ResultFile());
            // Only the file-name part of the path is kept. Unlike attachments, result files get no
            // logical name or size here.
            resultFile.FileName = Path.GetFileName(path);
            return resultFile;
        }

        public ITestCategory CreateTestCategory(string displayName, string type, string subType)
        {
            var testCategory = New(new TestCategory());
            testCategory.DisplayName = displayName;
            testCategory.Type = type;
            testCategory.SubType = subType;
            return testCategory;
        }

        public IAttachmentFile CreateAttachmentFile(string path)
        {
            var attachmentFile = New(new AttachmentFile());
            attachmentFile.FileName = Path.GetFileName(path);
            // The logical name starts equal to the file name and can be changed later.
            attachmentFile.FileLogicalName = attachmentFile.FileName;
            attachmentFile.FileSize = GetFileSize(path);
            return attachmentFile;
        }

        public ITestAttachmentFile CreateTestAttachmentFile(string path)
        {
            var attachmentFile = New(new TestAttachmentFile());
            attachmentFile.FileName = Path.GetFileName(path);
            attachmentFile.FileLogicalName = attachmentFile.FileName;
            attachmentFile.FileSize = GetFileSize(path);
            return attachmentFile;
        }

        public IGeneralProperty CreateGeneralProperty(string name, string value, bool visible, GeneralPropertyCategory category)
        {
            var generalProperty = New(new GeneralProperty());
            generalProperty.DisplayName = name;
            // A null value is stored as an empty string. Every property made here is editable.
            generalProperty.Value = value ?? string.Empty;
            generalProperty.Visible = visible;
            generalProperty.Category = category;
            generalProperty.IsEditEnable = true;
            return generalProperty;
        }

        public IPredefinedComment CreatePredefinedComment(string comment, string category)
        {
            var predefinedComment = New(new PredefinedComment());
            predefinedComment.Comment = comment;
            predefinedComment.Category = category;
            return predefinedComment;
        }

        public ITestUserComment CreateTestUserComment(string comment, string predefinedComment)
        {
            var userComment = New(new TestUserComment());
            userComment.Comment = comment;
            userComment.PredefinedComment = predefinedComment;
            return userComment;
        }

        public IUserComment CreateUserComment(string comment, string predefinedComment)
        {
            var userComment = New(new UserComment());
            userComment.Comment = comment;
            userComment.PredefinedComment = predefinedComment;
            return userComment;
        }

        public IUser CreateUser(string userId, string firstName, string lastName, string accountName)
        {
            // Bypasses New: the user gets a fresh id but no timestamp or sync state. The account
            // name also serves as the tenant's display name.
            return new UserBasicInformation
            {
                ObjectUniqueIdentifier = Guid.NewGuid(),
                UserId = userId,
                FirstName = firstName,
                LastName = lastName,
                Tenant = new Tenant { AccountName = accountName, AccountDisplayName = accountName }
            };
        }

        #endregion

        #region IPersistencyJobEntityFactory

        /// <summary>
        /// Returns a plain instance with no id, time or state set. The reader that asked for it
        /// fills these from the stored row.
        /// </summary>
        public IJob CreateJob() => new Job();

        public IAssignee CreateAssignee() => new Assignee();

        public IJobSummary CreateJobSummary() => new LocalJobSummary();

        public IGeneralProperty CreateGeneralProperty() => new GeneralProperty();

        public IPredefinedValue CreatePredefinedValue() => new PredefinedValue();

        public IPredefinedComment CreatePredefinedComment() => new PredefinedComment();

        public IConfigurationFile CreateConfigurationFile() => new ConfigurationFile();

        public ITestConfigurationFile CreateTestConfigurationFile() => new TestConfigurationFile();

        public IAttachmentFile CreateAttachment() => new AttachmentFile();

        public ITestAttachmentFile CreateTestAttachmentFile() => new TestAttachmentFile();

        public ITestCategory CreateTestCategory() => new TestCategory();

        public ITestIdentifier CreateTestIdentifier() => new TestIdentifier();

        public ICustomIdentifier CreateCustomIdentifier() => new CustomIdentifier();

        public ITest CreateTest() => new Test();

        public IResultFile CreateResultFile() => new ResultFile();

        public IUserComment CreateUserComment() => new UserComment();

        public ITestUserComment CreateTestUserComment() => new TestUserComment();

        #endregion
    }
}
