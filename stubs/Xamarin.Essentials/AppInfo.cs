// Stand-in for Xamarin.Essentials AppInfo and DeviceInfo: the installed app's version (taken from
// the assembly of the running Xamarin.Forms application, else the program's entry assembly) and
// the version of the system the app runs on.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static Version Version => AppAssembly?.GetName().Version ?? new Version(0, 0, 0, 0);

        public static string VersionString => Version.ToString(3);

        public static string BuildString => Version.ToString();

        private static Assembly AppAssembly
        {
            get
            {
                object app = global::Xamarin.Forms.Application.Current;
                return app != null ? app.GetType().Assembly : Assembly.GetEntryAssembly();
            }
        }
    }

    public static class DeviceInfo
    {
        public static Version Version => Environment.OSVersion.Version;

        public static string VersionString => Version.ToString();
    }

    public static class DeviceDisplay
    {
        /// <summary>Kept for the app to read back; a console has no screen to keep on.</summary>
        public static bool KeepScreenOn { get; set; }
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            global::Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }
    }
}
