/*
 * Event arguments for job uploads. One wraps the arguments of a single attachment upload. The
 * other reports, for a named job, how many result files have been uploaded so far and the total.
 */
using System;

namespace Ralsanex.TestFlow.JobManager.Definitions.EventArguments
{
    public class JobAttachmentFileUploadEventArgs : EventArgs
    {
        public JobAttachmentFileUploadEventArgs(FileUploadEventArgs fileUploadEventArgs)
        {
            FileUploadEventArgs = fileUploadEventArgs;
        }

        public FileUploadEventArgs FileUploadEventArgs { get; }
    }

    /// <summary>
    /// Progress of the upload of a job's result files.
    /// </summary>
    public class JobResultFileUploadProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The counts are stored exactly as passed. The constructor does no range checks.
        /// </summary>
        public JobResultFileUploadProgressEventArgs(string jobName, int uploadedFiles, int totalFiles)
        {
            JobName = jobName;
            UploadedFiles = uploadedFiles;
            TotalFiles = totalFiles;
        }

        public string JobName { get; }

        public int UploadedFiles { get; }

        public int TotalFiles { get; }
    }
}
