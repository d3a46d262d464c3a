using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.JobManager.Client
{
    /// <summary>
    /// Folders and files of the job manager on the device: the jobs of each user and account are kept
    /// in JobsFolder/&lt;userId&gt;/&lt;accountName&gt;/&lt;jobId&gt;.
    /// </summary>
    public static class Constants
    {
        private static readonly Lazy<string> dataFolder = new Lazy<string>(() =>
            Path.Combine(Environment.GetEnvironmentVariable("TESTFLOW_APP_DATA") is string folder && folder.Trim().Length > 0
                             ? folder
                             : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "testflow"),
                         "files"));

        /// <summary>
        /// The application's files folder, the one Xamarin.Essentials' FileSystem.AppDataDirectory
        /// gives on the device (&lt;TESTFLOW_APP_DATA or local application data/testflow&gt;/files),
        /// taken once.
        /// </summary>
        public static string DataFolder => dataFolder.Value;

        public static string JobsFolder => Path.Combine(DataFolder, "Jobs");

        public static string LogFilePath => Path.Combine(DataFolder, "Logs", "JobManager.log");

        /// <summary>
        /// The signed-in session, kept so that a restarted application is still signed in.
        /// </summary>
        internal static string SessionFilePath => Path.Combine(DataFolder, "Session.json");

        public static string GetUserJobsFolder(IUser user)
        {
            return Path.Combine(JobsFolder, user.UserId, user.Tenant.AccountName);
        }

        /// <summary>
        /// One folder per user that has had jobs on this device; each holds one folder per account.
        /// </summary>
        public static IEnumerable<string> GetUserJobsFolders()
        {
            return Directory.Exists(JobsFolder) ? Directory.GetDirectories(JobsFolder).ToList() : new List<string>();
        }
    }
}
