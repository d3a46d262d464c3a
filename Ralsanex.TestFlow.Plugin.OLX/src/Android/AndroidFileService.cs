/*
 * Handles report files on Android. A report is either downloaded from a URL or already on disk,
 * and is copied into the app's external cache folder named "cache". It is then handed to another
 * app through a FileProvider content URI, with a MIME type picked from the file extension.
 * OpenReportFile and OpenLocalReportFile both end in OpenFile, which copies the file through
 * GetFile and launches the view intent in OpenInNative. GetCachePath exposes a "PDF" path under
 * the same cache folder for the local report generator.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Android.Content;
using AndroidX.Core.Content;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Android
{
	internal class AndroidFileService : IFileService
	{
		public string GetRoot()
		{
			return "file:///android_asset/";
		}

		/// <summary>
		/// Picks the external cache directory whose folder name is "cache" and joins fileName onto
		/// it; every copy and download in this class goes there.
		/// </summary>
		private static string GetCacheFilePath(string fileName)
		{
			return Path.Combine(global::Android.App.Application.Context.GetExternalCacheDirs().FirstOrDefault(row => row.Name == "cache").ToString(), fileName);
		}

		public void OpenFile(string filePath)
		{
			// The copy lands in the cache folder so the FileProvider can build a content URI for
			// it; a file already in that folder is read and rewritten in place.
			var file = GetFile(filePath);
			file.SetReadable(true);
			OpenInNative(file, filePath);
		}

		public void OpenReportFile(string reportUrl, string fileName)
		{
			// Download or open failures go to App Center crash reporting and are not rethrown, so
			// callers get no signal.
			try
			{
				// A null or empty URL does nothing.
				if (!string.IsNullOrEmpty(reportUrl))
				{
					string filePath = GetCacheFilePath(fileName);
					WebClient webClient = new WebClient();

					// Blocks the calling thread until the whole download is written to the cache
					// path.
					webClient.DownloadFile(reportUrl, filePath);

					if (System.IO.File.Exists(filePath))
					{
						OpenFile(filePath);
					}
				}
			}
			catch (Exception exception)
			{
				Crashes.TrackError(exception);
			}
		}

		private Java.IO.File GetFile(string filePath)
		{
			var fileInfo = new FileInfo(filePath);

			string destinationPath = GetCacheFilePath(fileInfo.Name);

			byte[] bytes = System.IO.File.ReadAllBytes(filePath);
			System.IO.File.WriteAllBytes(destinationPath, bytes);
			Java.IO.File file = new Java.IO.File(destinationPath);
			file.SetReadable(true);

			return file;
		}

		private void OpenInNative(Java.IO.File file, string filePath)
		{
			// GetUriForFile only resolves an authority belonging to a FileProvider the app
			// declares, so this name must match that declaration.
			string appFileProvider = Forms.Context.ApplicationContext.PackageName + ".fileprovider";

			string mimeCode = GetMiMeCode(filePath);

			var photoURI = FileProvider.GetUriForFile(
				global::Android.App.Application.Context,
				appFileProvider,
				file);

            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(photoURI, mimeCode);
            // GrantReadUriPermission lets the receiving app read the content URI.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission | ActivityFlags.NewDocument);

            Forms.Context.StartActivity(intent);
		}

		private string GetMiMeCode(string filePath)
		{
			string mimeCode = "";
			string extension = Path.GetExtension(filePath);
			if (extension != null)
			{
				switch (extension.ToLower())
				{
					case ".txt":
						mimeCode = "text/plain";
						break;

					case ".doc":
					case ".docx":
						mimeCode = "application/msword";
						break;

					case ".pdf":
						mimeCode = "application/pdf";
						break;

					case ".xls":
					case ".xlsx":
						mimeCode = "application/vnd.ms-excel";
						break;
					case ".jpg":
					case ".jpeg":
					case ".png":
						mimeCode = "image/jpeg";
						break;

					default:
						mimeCode = "*/*";
						break;
				}
			}
			return mimeCode;
		}

        public string GetCachePath()
        {
		   // Returns the "PDF" path under the cache folder; LocalReportService treats it as a
		   // folder and puts reportName.pdf inside it.
		   return GetCacheFilePath("PDF");
        }

        public void OpenLocalReportFile(string reportUrl, string fileName)
        {
            // Here reportUrl is a local path; nothing happens when no file exists there.
            if (System.IO.File.Exists(reportUrl))
            {
               OpenFile(reportUrl);
            }
        }

        /// <summary>
        /// Does nothing on Android.
        /// </summary>
        public void CloseLocalReport()
        {
        }
    }
}
