/*
 * Opens files in another app on the device. OpenReportFile downloads a URL into the external cache
 * folder and passes the result to OpenFile. OpenFile copies the file into that folder, turns the
 * copy into a FileProvider content URI and starts a view intent typed by the file extension. A
 * cached file of the same name is overwritten each time.
 */
using Android.App;
using Android.Content;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Java.IO;
using Environment = Android.OS.Environment;
using File = Java.IO.File;
using System.IO;
using System.Linq;

namespace Ralsanex.TestFlowNGMobile.App.DroidService
{
    class FileService : IFileService
    {
        public string GetRoot()
        {
            return "file:///android_asset/";
        }

        /// <summary>
        /// Joins the file name onto the first external cache directory named cache, so report.pdf
        /// becomes that directory plus /report.pdf.
        /// </summary>
        private string GetCacheFilePath(string fileName)
        {
            var externalCacheDirs = Application.Context.GetExternalCacheDirs().ToArray();
            var subCacheDir = externalCacheDirs.FirstOrDefault(row => row.Name == "cache");
            string filePath = Path.Combine(subCacheDir.ToString(), fileName);
            return filePath;
        }

        public void OpenFile(string filePath)
        {
            var file = GetFile(filePath);
            file.SetReadable(true);
            OpenInNative(file, filePath);
        }

        public void OpenReportFile(string reportUrl, string fileName)
        {
            if (!string.IsNullOrEmpty(reportUrl))
            {
                string reportFilePath = GetCacheFilePath(fileName);

                // The download blocks the calling thread and a failure throws out of this method;
                // the Exists check opens only a file that was actually written.
                var webCl = new System.Net.WebClient();
                webCl.DownloadFile(new System.Uri(reportUrl), reportFilePath);

                if (System.IO.File.Exists(reportFilePath))
                    OpenFile(reportFilePath);
            }
        }

        private File GetFile(string filePath)
        {
            // Copying into the cache puts the file where the FileProvider can serve it; a source
            // already in that folder, as after OpenReportFile, is rewritten in place.
            FileInfo originalFile = new FileInfo(filePath);
            var cachPath = GetCacheFilePath(originalFile.Name);

            var bytes = System.IO.File.ReadAllBytes(filePath);
            System.IO.File.WriteAllBytes(cachPath, bytes);

            var file = new File(cachPath);
            file.SetReadable(true);

            return file;
        }

        private void OpenInNative(File file, string filePath)
        {
            // GetUriForFile throws unless this authority matches the app's registered
            // FileProvider.
            var authority = Xamarin.Forms.Forms.Context.ApplicationContext.PackageName + ".fileprovider";

            var type = GetMiMeCode(filePath);

            var uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Application.Context, authority, file);

            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(uri, type);
            // Read permission lets the viewer open the content URI, and NewTask starts it in its
            // own task.
            intent.SetFlags(ActivityFlags.GrantReadUriPermission |
                            ActivityFlags.NewDocument |
                            ActivityFlags.NewTask);
            Xamarin.Forms.Forms.Context.StartActivity(intent);
        }

        private string GetMiMeCode(string filePath)
        {
            var type = "";
            var ext = Path.GetExtension(filePath);

            if (ext != null)
            {
                switch (ext.ToLower())
                {
                    case ".txt":
                        type = "text/plain";
                        break;
                    case ".doc":
                    case ".docx":
                        type = "application/msword";
                        break;
                    case ".pdf":
                        type = "application/pdf";
                        break;
                    case ".xls":
                    case ".xlsx":
                        type = "application/vnd.ms-excel";
                        break;
                    case ".jpg":
                    case ".jpeg":
                    case ".png":
                        type = "image/jpeg";
                        break;
                    default:
                        type = "*/*";
                        break;
                }
            }

            return type;
        }
    }
}
