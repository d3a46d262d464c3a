using System.IO;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// The folders of a job under the local persistency folder: &lt;root&gt;/&lt;jobId&gt;/...
    /// </summary>
    public static class CommonUtils
    {
        public const string AttachmentsFolder = "Attachments";

        public const string TestAttachmentsFolder = "TestAttachments";

        public const string TestResultFolder = "Results";

        public static string GetJobAttachmentFilePath(string fileName, string persistPath, string jobId)
        {
            return Path.Combine(persistPath, jobId, AttachmentsFolder, fileName);
        }

        public static string GetTestAttachmentFilePath(string fileName, string persistPath, string jobId, string testId)
        {
            return Path.Combine(persistPath, jobId, TestAttachmentsFolder, testId, fileName);
        }
    }

    /// <summary>
    /// Synchronisation state of a job element: 0 is synced, any other value is dirty.
    /// </summary>
    public static class SyncObjectState
    {
        public const byte Synced = 0;

        public const byte Dirty = 1;

        public static bool IsSynced(ISynchroObject synchroObject)
        {
            return synchroObject.State == Synced;
        }

        public static bool IsDirty(ISynchroObject synchroObject)
        {
            return synchroObject.State != Synced;
        }
    }
}
