using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Ralsanex.TestFlow.JobManager.Client
{
    /// <summary>
    /// The job and test offsets of a job: the local ones are those of the server version last taken
    /// in, kept as {"offsetId": n} in JobOffSet.txt and TestOffSet.txt of the job folder (-1 when
    /// none); the server ones are those of the last job list.
    /// </summary>
    public class JobSyncState
    {
        public const string JobOffsetFileName = "JobOffSet.txt";
        public const string TestOffsetFileName = "TestOffSet.txt";

        private readonly string jobFolderPath;

        public JobSyncState(string jobFolderPath, Guid jobId)
        {
            this.jobFolderPath = jobFolderPath;
            JobId = jobId;
            LocalJobOffset = ReadOffset(JobOffsetFileName);
            LocalTestOffset = ReadOffset(TestOffsetFileName);
            ServerJobOffset = -1;
            ServerTestOffset = -1;
        }

        public Guid JobId { get; }

        public long LocalJobOffset { get; private set; }

        public long LocalTestOffset { get; private set; }

        public long ServerJobOffset { get; private set; }

        public long ServerTestOffset { get; private set; }

        public bool JobUpdatesAvailable => ServerJobOffset > LocalJobOffset;

        public bool TestUpdatesAvailable => ServerTestOffset > LocalTestOffset;

        /// <summary>
        /// The device holds offsets the server never gave out: its copy of the job cannot be
        /// compared with the server's until it is taken in again.
        /// </summary>
        public bool Stalled => ServerJobOffset >= 0 && (LocalJobOffset > ServerJobOffset || LocalTestOffset > ServerTestOffset);

        public void SetServerOffsets(long jobOffset, long testOffset)
        {
            ServerJobOffset = jobOffset;
            ServerTestOffset = testOffset;
        }

        /// <summary>
        /// Records the server version now held on the device.
        /// </summary>
        internal void SetLocalOffsets(long jobOffset, long testOffset)
        {
            Directory.CreateDirectory(jobFolderPath);
            WriteOffset(JobOffsetFileName, jobOffset);
            WriteOffset(TestOffsetFileName, testOffset);
            LocalJobOffset = jobOffset;
            LocalTestOffset = testOffset;
        }

        private long ReadOffset(string fileName)
        {
            var path = Path.Combine(jobFolderPath, fileName);
            try
            {
                return File.Exists(path) ? (long)JObject.Parse(File.ReadAllText(path))["offsetId"] : -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        private void WriteOffset(string fileName, long offset)
        {
            File.WriteAllText(Path.Combine(jobFolderPath, fileName), new JObject { ["offsetId"] = offset }.ToString());
        }
    }
}
