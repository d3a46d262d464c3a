/*
 * Concrete entity classes of a job, each a property bag that implements a read interface and its
 * writable Internal counterpart. All but PredefinedValue, CustomIdentifier and TestTypeDefinition
 * derive from SynchroObject and so carry identity, time stamp and sync state. Test-level variants
 * of files and comments add only a TestId Guid. A Test holds its category and identifier as Guids,
 * plus lists of results and files and one optional comment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// Not a SynchroObject: it has its own identifier and version field but no sync state, and
    /// Job.IsJobSynced does not visit it.
    /// </summary>
    public class PredefinedValue : IPredefinedValueInternal
    {
        public Guid ObjectUniqueIdentifier { get; set; }

        public string Value { get; set; } = string.Empty;

        public Constraint Constraint { get; set; }

        public string VersionInCompatibleFields { get; set; } = string.Empty;
    }

    public class GeneralProperty : SynchroObject, IGeneralPropertyInternal, ICopy<IGeneralProperty>
    {
        public string DisplayName { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;

        public GeneralPropertyCategory Category { get; set; }

        public bool Visible { get; set; }

        public int Order { get; set; }

        public bool IsEditEnable { get; set; }

        public List<IPredefinedValue> PredefinedValues { get; set; } = new List<IPredefinedValue>();

        public IGeneralProperty Copy()
        {
            // MemberwiseClone shares every reference, and the predefined value list is then
            // replaced by a new list holding the same elements. Adding to or removing from the
            // copy's list leaves the original alone, but editing a shared value affects both. A
            // null list stays null.
            var copy = (GeneralProperty)MemberwiseClone();
            copy.PredefinedValues = PredefinedValues?.ToList();
            return copy;
        }
    }

    public class PredefinedComment : SynchroObject, IPredefinedCommentInternal
    {
        public string Category { get; set; } = string.Empty;

        public string Comment { get; set; } = string.Empty;
    }

    public class ConfigurationFile : SynchroObject, IConfigurationFileInternal
    {
        public string FileLogicalName { get; set; } = string.Empty;

        public string FileName { get; set; } = string.Empty;

        public long FileSize { get; set; }
    }

    public class TestConfigurationFile : ConfigurationFile, ITestConfigurationFileInternal
    {
        public Guid TestId { get; set; }
    }

    public class AttachmentFile : SynchroObject, IAttachmentFileInternal
    {
        public string FileLogicalName { get; set; } = string.Empty;

        public string FileName { get; set; } = string.Empty;

        public long FileSize { get; set; }
    }

    public class TestAttachmentFile : AttachmentFile, ITestAttachmentFileInternal
    {
        public Guid TestId { get; set; }
    }

    public class UserComment : SynchroObject, IUserCommentInternal
    {
        public string Comment { get; set; } = string.Empty;

        public string PredefinedComment { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to an empty user object rather than null, so AddedBy can be read without a null
        /// check unless it is later set to null.
        /// </summary>
        public IUser AddedBy { get; set; } = new UserBasicInformation();
    }

    public class TestUserComment : UserComment, ITestUserCommentInternal
    {
        public Guid TestId { get; set; }
    }

    public class TestCategory : SynchroObject, ITestCategoryInternal
    {
        public string DisplayName { get; set; } = string.Empty;

        public string Type { get; set; } = string.Empty;

        public string SubType { get; set; } = string.Empty;

        public Guid PreviousObjectUniqueIdentifier { get; set; }

        public Guid NextObjectUniqueIdentifier { get; set; }
    }

    /// <summary>
    /// Like PredefinedValue, it carries no sync state of its own.
    /// </summary>
    public class CustomIdentifier : ICustomIdentifierInternal
    {
        public Guid ObjectUniqueIdentifier { get; set; }

        public string DisplayName { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;

        public string VersionInCompatibleFields { get; set; } = string.Empty;
    }

    public class TestIdentifier : SynchroObject, ITestIdentifierInternal
    {
        public string AggregatedIdentifier { get; set; } = string.Empty;

        public long RowNr { get; set; }

        public Guid PreviousObjectUniqueIdentifier { get; set; }

        public Guid NextObjectUniqueIdentifier { get; set; }

        public string GroupId { get; set; } = string.Empty;

        public List<ICustomIdentifier> CustomIdentifiers { get; set; } = new List<ICustomIdentifier>();

        /// <summary>
        /// Read side of CustomIdentifiers; it returns the same list that the setter above holds.
        /// </summary>
        IEnumerable<ICustomIdentifier> ITestIdentifier.CustomIdentifiers => CustomIdentifiers;
    }

    public class ResultFile : SynchroObject, IResultFileInternal
    {
        public string FileName { get; set; } = string.Empty;

        public bool IsHistory { get; set; }
    }

    /// <summary>
    /// Names the columns of the test order.
    /// </summary>
    public class TestTypeDefinition
    {
        public long RowNr { get; set; }
    }

    public class Test : SynchroObject, ITestInternal
    {
        /// <summary>
        /// Category and identifier are referenced by Guid rather than by object, so a Test holds no
        /// object links into the job's collections.
        /// </summary>
        public Guid TestCategory { get; set; }

        public Guid TestIdentifier { get; set; }

        public DateTime AcquisitionTime { get; set; }

        public string ExecutedBy { get; set; } = string.Empty;

        public TestVerdict Verdict { get; set; }

        /// <summary>
        /// Each new test starts with its own empty Geolocation instance.
        /// </summary>
        public Geolocation Geolocation { get; set; } = new Geolocation();

        public List<IResultFile> Results { get; set; } = new List<IResultFile>();

        public List<ITestConfigurationFile> ConfigurationFiles { get; set; } = new List<ITestConfigurationFile>();

        /// <summary>
        /// May be null; Job.IsJobSynced checks for this before adding the comment.
        /// </summary>
        public ITestUserComment Comment { get; set; }

        public List<ITestAttachmentFile> AttachmentFiles { get; set; } = new List<ITestAttachmentFile>();

        /// <summary>
        /// HistoryId and IsHistory come from IEntityHistory through ITestInternal.
        /// </summary>
        public Guid HistoryId { get; set; }

        public bool IsHistory { get; set; }

        IEnumerable<IResultFile> ITest.Results => Results;

        IEnumerable<ITestConfigurationFile> ITest.ConfigurationFiles => ConfigurationFiles;

        IEnumerable<ITestAttachmentFile> ITest.AttachmentFiles => AttachmentFiles;
    }
}
