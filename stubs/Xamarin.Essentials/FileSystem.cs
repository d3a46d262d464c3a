// Stand-in for Xamarin.Essentials FileSystem: the app's folders, all under one data folder that
// the TESTFLOW_APP_DATA environment variable can move (default: <local app data>/testflow).
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public const string DataFolderVariable = "TESTFLOW_APP_DATA";

        internal static string DataFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(DataFolderVariable);
                if (string.IsNullOrWhiteSpace(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                        Environment.SpecialFolderOption.Create), "testflow");
                }
                return folder;
            }
        }

        /// <summary>Files the app keeps (the app's "files" folder).</summary>
        public static string AppDataDirectory => Ensure(Path.Combine(DataFolder, "files"));

        /// <summary>Files the app may lose (the app's "cache" folder).</summary>
        public static string CacheDirectory => Ensure(Path.Combine(DataFolder, "cache"));

        private static string Ensure(string folder)
        {
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
