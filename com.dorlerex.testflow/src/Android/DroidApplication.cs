/*
 * Supplies the Android side of the application. BindPlatformServices, handed to the base
 * constructor, registers Android implementations of the message, file, preferences and settings
 * services as singletons. The installation id is made on first read and kept in the device
 * preferences. The version strings come from the package manager, and dates and times use the
 * current culture's short patterns.
 */
using System;
using System.Globalization;
using Android.App;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Ralsanex.TestFlowNGMobile.App.Interface;

namespace Ralsanex.TestFlowNGMobile.App.Android
{
    /// <summary>
    /// The application on Android: its identity and version from the package, dates in the
    /// device's formats, and the platform services the shared code leaves to the platform.
    /// </summary>
    public class DroidApplication : XamarinApplication
    {
        private const string UniqueIdKey = "UniqueId";

        public DroidApplication(Activity activity) : base(BindPlatformServices, activity)
        {
        }

        private static void BindPlatformServices(IIoc ioc)
        {
            ioc.BindAsSingleton<IMessageService, Services.DialogService>();
            ioc.BindAsSingleton<IFileService, DroidService.FileService>();
            ioc.BindAsSingleton<IPreferences, DroidPreferences>();
            ioc.BindAsSingleton<ISettings, Settings.Settings>();
        }

        /// <summary>
        /// Made once per installation and kept in the preferences.
        /// </summary>
        public override string UniqueId
        {
            get
            {
                // An empty stored value counts as missing, so the id is made once and each later
                // read returns the stored text. DroidPreferences leaves keys with no scope
                // unprefixed, so this is the same entry as its empty-scope key UniqueId.
                var id = Xamarin.Essentials.Preferences.Get(UniqueIdKey, string.Empty);
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString();
                    Xamarin.Essentials.Preferences.Set(UniqueIdKey, id);
                }
                return id;
            }
        }

        public override string AppVersion => PackageInfo.VersionName;

        public override string BuildVersion => PackageInfo.VersionCode.ToString();

        private static global::Android.Content.PM.PackageInfo PackageInfo
        {
            get
            {
                var context = Application.Context;
                // The package info is fetched anew on each read, with no extra flags.
                return context.PackageManager.GetPackageInfo(context.PackageName, 0);
            }
        }

        public override string ConvertToDeviceShortDateFormat(DateTime inputDateTime)
        {
            // "d" and "t" are the culture's short date and short time patterns; en-US writes the
            // date as month/day/year.
            return inputDateTime.ToString("d", CultureInfo.CurrentCulture);
        }

        public override string ConvertToDeviceTimeFormat(DateTime inputDateTime)
        {
            return inputDateTime.ToString("t", CultureInfo.CurrentCulture);
        }

        public override void Exit()
        {
            RunningDevice.Current.KillApplication();
        }
    }
}
