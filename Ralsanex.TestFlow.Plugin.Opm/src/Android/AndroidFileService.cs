/*
 * Opens files on Android by placing them in the external cache directory named "cache" and
 * starting a view intent with a FileProvider content URI. OpenReportFile downloads into that
 * directory and then calls OpenFile. OpenLocalReportFile opens an existing path through OpenFile.
 * GetCachePath returns the PDF folder path in the same directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Android.Content;
using AndroidX.Core.Content;
using Microsoft.AppCenter.Crashes;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;

namespace Ralsanex.TestFlow.Plugin.Opm.Android
{
    internal class AndroidFileService : IFileService
    {
        private static string GetCacheFilePath(string fileName)
        {
            // Only the cache directory whose name is "cache" is used; if none matches,
            // FirstOrDefault yields null and ToString throws.
            return Path.Combine(global::Android.App.Application.Context.GetExternalCacheDirs().FirstOrDefault(row => row.Name == "cache").ToString(), fileName);
        }

        /// <summary>
        /// The file is first copied into the external cache so the FileProvider can hand out a
        /// content URI for it.
        /// </summary>
        public void OpenFile(string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            string destinationPath = GetCacheFilePath(fileInfo.Name);
            // The copy is skipped when the file already sits at the destination, as a file
            // downloaded by OpenReportFile does, because copying a file onto itself would throw.
            if (!string.Equals(Path.GetFullPath(fileName), Path.GetFullPath(destinationPath), StringComparison.Ordinal))
            {
                System.IO.File.Copy(fileName, destinationPath, true);
            }

            var file = new Java.IO.File(destinationPath);
            file.SetReadable(true);
            var context = global::Android.App.Application.Context;
            var uri = FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", file);
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(uri, Path.GetExtension(fileName)?.ToLower() == ".pdf" ? "application/pdf" : "*/*");
            // GrantReadUriPermission lets the receiving viewer read the content URI.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission | ActivityFlags.NewDocument);
            context.StartActivity(intent);
        }

        /// <summary>
        /// Downloads the report into the external cache and opens it; a failure is only reported
        /// to App Center.
        /// </summary>
        public void OpenReportFile(string reportUrl, string fileName)
        {
            try
            {
                if (!string.IsNullOrEmpty(reportUrl))
                {
                    string filePath = GetCacheFilePath(fileName);
                    using (var webClient = new WebClient())
                    {
                        webClient.DownloadFile(reportUrl, filePath);
                    }

                    if (System.IO.File.Exists(filePath))
                    {
                        OpenFile(filePath);
                    }
                }
            }
            catch (Exception exception)
            {
                // Download and open failures are tracked and swallowed, so callers never see an
                // exception.
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// reportUrl is treated as a local path here and fileName is ignored; a missing file does
        /// nothing.
        /// </summary>
        public void OpenLocalReportFile(string reportUrl, string fileName)
        {
            if (System.IO.File.Exists(reportUrl))
            {
                OpenFile(reportUrl);
            }
        }

        /// <summary>
        /// The "PDF" folder of the external cache, where local reports are written.
        /// </summary>
        public string GetCachePath()
        {
            return GetCacheFilePath("PDF");
        }

        public void CloseLocalReport()
        {
        }
    }
}
