// Stand-in for Android.Runtime of Mono.Android (ResourceIdManager), plus HostDevice: what the phone's screen and
// system show besides the app's own views (dialogs, toasts, started activities), for the host program to print.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Resource ids are final in the app's own Resource class; nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }

    /// <summary>The phone as the host plays it: the app package, its folders, and what the OS shows.</summary>
    public static class HostDevice
    {
        static readonly object gate = new object();
        static readonly List<App.AlertDialog> dialogs = new List<App.AlertDialog>();
        static readonly List<string> toasts = new List<string>();

        /// <summary>Where the OS writes what it is asked to do (open a URL or file, dial, mail).</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        /// <summary>The installed app: its package name is its assembly's name.</summary>
        public static Assembly AppAssembly { get; set; } = Assembly.GetEntryAssembly();

        public static string PackageName => AppAssembly?.GetName().Name ?? "app";

        /// <summary>The app package's assets (file:///android_asset/...): the Assets folder installed beside the app.</summary>
        public static string AssetsDirectory => Path.Combine(Path.GetDirectoryName(AppAssembly?.Location ?? AppContext.BaseDirectory), "Assets");

        /// <summary>The app's private data folder: TESTFLOW_APP_DATA, else "testflow" in the user's local data folder (as Xamarin.Essentials' FileSystem).</summary>
        public static string DataDirectory
        {
            get
            {
                string root = System.Environment.GetEnvironmentVariable("TESTFLOW_APP_DATA");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "testflow");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        public static IReadOnlyList<App.AlertDialog> OpenDialogs
        {
            get { lock (gate) return dialogs.ToArray(); }
        }

        /// <summary>Returns the toasts shown since the last call.</summary>
        public static IReadOnlyList<string> TakeToasts()
        {
            lock (gate)
            {
                var shown = toasts.ToArray();
                toasts.Clear();
                return shown;
            }
        }

        internal static void AddDialog(App.AlertDialog dialog)
        {
            lock (gate) dialogs.Add(dialog);
        }

        internal static void RemoveDialog(App.AlertDialog dialog)
        {
            lock (gate) dialogs.Remove(dialog);
        }

        internal static void AddToast(string text)
        {
            lock (gate) toasts.Add(text);
        }

        internal static string Folder(params string[] parts)
        {
            var path = Path.Combine(DataDirectory, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
