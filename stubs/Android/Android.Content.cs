// Stand-in for Android.Content of Mono.Android: contexts (package, folders, system services, starting
// activities, printed by the host), intents, broadcast receivers and the package manager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.Runtime;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewDocument = 0x80000,
        NewTask = 0x10000000,
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";

        public virtual Context ApplicationContext => this;

        public string PackageName => HostDevice.PackageName;

        public PackageManager PackageManager { get; } = new PackageManager();

        public Java.IO.File CacheDir => new Java.IO.File(HostDevice.Folder("cache"));

        public Java.IO.File FilesDir => new Java.IO.File(HostDevice.Folder("files"));

        /// <summary>The app's cache folder on the external storage (one volume, the folder named "cache").</summary>
        public Java.IO.File[] GetExternalCacheDirs() => new[] { new Java.IO.File(HostDevice.Folder("external", "cache")) };

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LocationService:
                    return new Locations.LocationManager();
                // Any other service name gives null in this stub; Android returns a manager for
                // each known service, such as connectivity or wifi.
                default:
                    return null;
            }
        }

        /// <summary>Every permission is granted on this phone.</summary>
        public Permission CheckSelfPermission(string permission) => Permission.Granted;

        /// <summary>Another app would handle the intent; the host prints what it was asked to open.</summary>
        public void StartActivity(Intent intent)
        {
            // No handler is looked up, so ActivityNotFoundException is never thrown, unlike
            // Android when no installed app handles the intent.
            HostDevice.Output.WriteLine("[os] start activity: " + intent);
            HostDevice.Output.Flush();
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }

        public Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Intent SetDataAndType(Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public override string ToString()
        {
            var text = Action + " " + Data;
            if (Type != null)
                text += " (" + Type + ")";
            return text;
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Permissions = 0x1000,
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public OS.BuildVersionCodes TargetSdkVersion { get; internal set; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
        public IList<string> RequestedPermissions { get; internal set; }
        public ApplicationInfo ApplicationInfo { get; internal set; }
    }

    /// <summary>Knows one package, the app: its version is its assembly's, its permissions those the code asks for.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Only the app's own package is known; Android finds any installed package.
            if (packageName != HostDevice.PackageName)
                throw new NameNotFoundException(packageName);
            var version = HostDevice.AppAssembly?.GetName().Version ?? new Version(0, 0, 0, 0);
            // RequestedPermissions lists every constant of the Manifest.Permission class here,
            // while Android lists the app manifest's uses-permission entries.
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = version.ToString(3),
                VersionCode = Math.Max(version.Revision, 0),
                RequestedPermissions = flags.HasFlag(PackageInfoFlags.Permissions) ? typeof(Manifest.Permission).GetFields().Select(f => (string)f.GetValue(null)).ToList() : null,
                ApplicationInfo = new ApplicationInfo { TargetSdkVersion = OS.Build.VERSION.SdkInt },
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>The device configuration handed to OnConfigurationChanged; nothing of it is read.</summary>
    public class Configuration : Java.Lang.Object
    {
    }
}

namespace Android.Net
{
    /// <summary>A URI; content URIs made by a FileProvider also keep the local file they stand for.</summary>
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        internal Uri(string text, string localPath = null)
        {
            this.text = text;
            LocalPath = localPath;
        }

        public string LocalPath { get; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>
        /// The local path is appended in brackets, which Android's Uri text never contains.
        /// </summary>
        public override string ToString() => LocalPath == null ? text : text + " [" + LocalPath + "]";

        /// <summary>
        /// Only the file name follows the authority, where Android's FileProvider puts a configured
        /// path name and the file's relative path.
        /// </summary>
        internal static Uri ForFile(string authority, string path) => new Uri("content://" + authority + "/" + System.IO.Path.GetFileName(path), path);
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string Camera = "android.permission.CAMERA";
            public const string ChangeNetworkState = "android.permission.CHANGE_NETWORK_STATE";
            public const string ChangeWifiState = "android.permission.CHANGE_WIFI_STATE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Locations
{
    /// <summary>GPS and network location are both switched on.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        public bool IsProviderEnabled(string provider) => provider == GpsProvider || provider == NetworkProvider;
    }
}

namespace Android.Provider
{
    /// <summary>The system settings provider; nothing of it is called.</summary>
    public static class Settings
    {
    }
}
