/*
 * Keeps, for each device and job, the last known result id as the name of a single empty file
 * under cacheFileDirectoryPath/deviceName/jobId. GetLastKnowResultId reads that name back and
 * creates the job folder on first use. SaveLastKnownResultId writes the file, or renames the one
 * already there. SaveLastKnownResultId creates only the device folder, so the job folder must
 * already exist; otherwise EnumerateFiles throws DirectoryNotFoundException.
 */
using System;
using System.IO;
using System.Linq;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.OLX.TestFlow
{
    public class LastKnownResultStorage
    {
        private readonly string cacheFileDirectoryPath;
        private readonly string deviceName;

        public LastKnownResultStorage(string cacheFileDirectoryPath, string deviceName)
        {
            this.cacheFileDirectoryPath = cacheFileDirectoryPath;
            this.deviceName = deviceName;
        }
        public Guid GetLastKnowResultId(ITestInfo testInfo)
        {
            var localDevicePath = GetActualDevicePath();
            // A fresh random id is returned whenever nothing is stored yet, whether the job folder
            // is new or empty.
            var lastKnowResultId = Guid.NewGuid();
            // Format "N" gives the 32 hex digits without hyphens, so the folder name has no
            // separators.
            var localJobFolderName = testInfo.JobProperties.JobId.ToString("N");
            var localJobFolderPath = Path.Combine(localDevicePath, localJobFolderName);

            if (!Directory.Exists(localJobFolderPath))
            {
                // CreateDirectory also creates the device folder if it is missing.
                Directory.CreateDirectory(localJobFolderPath);
                return lastKnowResultId;
            }

            var localFilesCount = Directory.EnumerateFiles(localJobFolderPath).Count();

            if (localFilesCount > 0)
            {
                // Only the first file's name is read. TryParse assigns its out argument even when
                // parsing fails, so a name that is not a Guid replaces the fresh random id.
                Guid.TryParse(new FileInfo(Directory.GetFiles(localJobFolderPath)[0]).Name, out lastKnowResultId);
            }

            return lastKnowResultId;
        }

        public void SaveLastKnownResultId(string lastKnownResultId, Guid jobId)
        {
            // A null or empty id leaves the stored file untouched.
            if (string.IsNullOrEmpty(lastKnownResultId))
            {
                return;
            }

            var localDevicePath = GetActualDevicePath();

            if (!Directory.Exists(localDevicePath))
            {
                Directory.CreateDirectory(localDevicePath);
            }

            var localJobFolderPath = GetLocalJobFolderPath(jobId);
            var localJobFilePath = Path.Combine(localJobFolderPath, lastKnownResultId);
            var localFilesCount = Directory.EnumerateFiles(localJobFolderPath).Count();

            if (localFilesCount == 0)
            {
                // File.Create returns an open stream, and disposing it at once releases the
                // handle. This leaves a zero-length file whose name is the id.
                File.Create(localJobFilePath).Dispose();
            }
            else
            {
                // Renaming the existing file keeps one file per folder. Nothing is renamed when the
                // id that is already stored is saved again.
                var existingFilePath = Directory.GetFiles(localJobFolderPath)[0];
                if (!string.Equals(Path.GetFileName(existingFilePath), lastKnownResultId, StringComparison.Ordinal))
                {
                    File.Move(existingFilePath, localJobFilePath);
                }
            }
        }

        private string GetLocalJobFolderPath(Guid jobId)
        {
            var localDevicePath = GetActualDevicePath();
            var localJobFolderName = jobId.ToString("N");
            var localJobFolderPath = Path.Combine(localDevicePath, localJobFolderName);
            return localJobFolderPath;
        }

        private string GetActualDevicePath()
        {
            return Path.Combine(cacheFileDirectoryPath, deviceName);
        }
    }
}
