/*
 * Describes the Android device and the running app to the shared RunningDevice base. The
 * constructor builds a PlatformInfo from Build fields and from the installed package's version
 * data, then hands it to the base constructor. It can also end its own process and expose the
 * application context as a requested type.
 */
#region References
using Android.App;
using Android.Content.PM;
using Android.OS;
#endregion
namespace Ralsanex.Mvvm {
    class RunningDeviceDroid : RunningDevice {
        public RunningDeviceDroid() : base(ReadInfo()) {
        }

        public override void KillApplication() {
            Process.KillProcess(Process.MyPid());
        }
        public override T GetAppContext<T>() {
            // The as cast returns null when the context is not of type T, and T must be a
            // reference type for the cast to compile.
            return Application.Context as T;
        }

        public static RunningDeviceDroid Create() {
            return new RunningDeviceDroid();
        }

        static PlatformInfo ReadInfo() {
            var package = GetPackageInfo();
            return new PlatformInfo {
                PlatformType = PlatformType.AndroidApp,
                OsVersion = PlatformOS.Android,
                SerialNumber = GetPlatformSerialNumer(),
                PlatformManufacturer = GetDeviceManifacturer(),
                ApplicationVersion = package.VersionName,
                ApplicationBuild = package.VersionCode.ToString(),
            };

        }

        static PackageInfo GetPackageInfo() {
            var context = Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }
        /// <summary>
        /// Builds a readable device label from Build fields. For example, Manufacturer "samsung"
        /// with Brand "samsung" and Model "SM-G960F" gives "Samsung SM-G960F". A different,
        /// non-empty brand is inserted between manufacturer and model.
        /// </summary>
        static string GetPlatformSerialNumer() {

            string result;
            if(Build.Brand != Build.Manufacturer && Build.Brand != string.Empty) {
                result = ProcessText(Build.Manufacturer) + ' ' + ProcessText(Build.Brand) + ' ' + ProcessText(Build.Model);
            }
            else {
                result = ProcessText(Build.Manufacturer) + ' ' + ProcessText(Build.Model);
            }
            return result;
        }
        static PlatformManufacturer GetDeviceManifacturer() {
            var manufacturer = Build.Manufacturer;
            // The brand is checked first, so a device whose brand is exactly "google" reports
            // GOOGLE whatever its manufacturer is. All matches are exact and case-sensitive.
            if(Build.Brand == "google") {
                return PlatformManufacturer.GOOGLE;
            }
            switch(manufacturer) {
                case "samsung":
                    return PlatformManufacturer.SAMSUNG;
                case "LGE":
                    return PlatformManufacturer.LG;
                default:
                    return PlatformManufacturer.OTHERS;

            }
        }
        static string ProcessText(string text) {
            //Trim any white space before or after text
            text = text.Trim();

            //Capitalise first letter
            var array = text.ToCharArray();
            // Empty text, or text whose first character is not lowercase, is returned trimmed but
            // otherwise unchanged.
            if(array.Length == 0 || !char.IsLower(array[0])) {
                return text;
            }
            array[0] = char.ToUpper(array[0]);
            text = new string(array);
            return text;
        }
    }
}
