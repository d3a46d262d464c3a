/*
 * Exposes the app's user settings as typed properties, each read from and written straight through
 * to IPreferences with nothing cached, so every get reflects the latest write. Most settings pass
 * the same first argument to Read and Write. The EULA and template flags instead pass the current
 * application version, so their values are stored per version string.
 */
using Ralsanex.TestFlowNG.ViewModels.Services;
using Ralsanex.TestFlowNGMobile.App.Interface;

namespace Ralsanex.TestFlowNGMobile.App.Settings
{
    public class Settings : ISettings
    {
        /// <summary>
        /// These key strings are what the stored values are found under, so renaming one makes the
        /// matching property return its default for values saved before.
        /// </summary>
        private const string UploadOnlyOverWifiKey = "UploadOnlyOverWifi";
        private const string RetainUploadedSequenceKey = "RetainUploadedSequence";
        private const string UsernamePrefKey = "Username";
        private const string ServerAddressPrefKey = "ServerAddress";
        private const string EulaApprovedKey = "ApprovedEULA";
        private const string TemplatesCopiedKey = "TemplatesCopied";

        private readonly IPreferences preferences;
        private readonly IApplication application;

        public Settings(IPreferences preferences, IApplication application)
        {
            this.preferences = preferences;
            this.application = application;
        }

        /// <summary>
        /// Falls back to true when nothing has been stored yet, so uploads are limited to Wi-Fi
        /// until the user changes it.
        /// </summary>
        public bool UploadOnlyOverWifi
        {
            get => preferences.Read("", UploadOnlyOverWifiKey, true);
            set => preferences.Write("", UploadOnlyOverWifiKey, value);
        }

        /// <summary>
        /// The property name differs from its key, RetainUploadedSequence, which is the name the
        /// value is stored under.
        /// </summary>
        public bool RetainUploaded
        {
            get => preferences.Read("", RetainUploadedSequenceKey, false);
            set => preferences.Write("", RetainUploadedSequenceKey, value);
        }

        public string UserName
        {
            get => preferences.Read("", UsernamePrefKey, "");
            set => preferences.Write("", UsernamePrefKey, value);
        }

        public string Server
        {
            get => preferences.Read("", ServerAddressPrefKey, "");
            set => preferences.Write("", ServerAddressPrefKey, value);
        }

        public bool EulaApproved
        {
            // A value written under one AppVersion is not read back under another, so this reads
            // false again until set for the new version.
            get => preferences.Read(application.AppVersion, EulaApprovedKey, false);
            set => preferences.Write(application.AppVersion, EulaApprovedKey, value);
        }

        public bool TemplatesCopied
        {
            get => preferences.Read(application.AppVersion, TemplatesCopiedKey, false);
            set => preferences.Write(application.AppVersion, TemplatesCopiedKey, value);
        }
    }
}
