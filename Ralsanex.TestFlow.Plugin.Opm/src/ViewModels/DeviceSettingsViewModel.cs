/*
 * Backs a settings page that shows the connected meter's identity fields, the chosen power unit
 * and a language-specific user guide link. The constructor fills the device fields from the result
 * service's current session, if there is one, and subscribes to OpmDeviceSessionOpened so the
 * fields refresh when a session opens later. Writes to bound properties are marshalled through
 * TaskRunner onto the UI thread. The selected power unit is read from and written to app settings
 * under the "CurrentPowerUnit" key, so the constructor and SetCurrentPowerUnit must use the same
 * key. Done pops the modal state, and the guide command opens a document address chosen by the
 * current language.
 */
using System;
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.Kernos;
using Ralsanex.Mvvm;
using Ralsanex.Opm.BleDeviceApi;
using Ralsanex.TestFlow.Plugin.Opm.Extensions;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    public sealed class DeviceSettingsViewModel : Base.BaseViewModel
    {
        /// <summary>
        /// Each of these fields is overwritten every time its matching title property is read, so
        /// it only holds the last value returned.
        /// </summary>
        private string opmPowerUnits = string.Empty;
        private string deviceInformationTitle = string.Empty;
        private string helpTitle = string.Empty;

        /// <summary>
        /// User guide file names, one per language, that GetUserGuide appends to URL_COMMON_PATH;
        /// the English file is the fallback for any language without its own case.
        /// </summary>
        private const string USER_MANUAL_EN_URL_LINK = "User_Guide_PX1_English_(1079777).pdf";
        private const string USER_MANUAL_ES_URL_LINK = "User_Guide_PX1_Spanish_(1079906).pdf";
        private const string USER_MANUAL_DE_URL_LINK = "User_Guide_PX1_German_(1079908).pdf";
        private const string USER_MANUAL_RUS_URL_LINK = "User_Guide_PX1_Russian_(1079907).pdf";
        private const string USER_MANUAL_FR_URL_LINK = "User_Guide_PX1_French_(1079909).pdf";
        private const string USER_MANUAL_ZH_HANS_URL_LINK = "User_Guide_PX1_Simplified_Chinese_(1079910).pdf";
        private const string URL_COMMON_PATH = "https://documents.vendor.example/Products/UserGuides/";

        private readonly IOffJobResultService resultService;
        private readonly IAppSettingsService appSettingsService;
        private readonly ApplicationStates appStates;
        private readonly ILanguageService languageService;

        public ICommand OnDoneClick { get; set; }
        public ICommand GetUserGuideCommand { get; }

        /// <summary>
        /// The identity properties are set only by UpdateProperties, so they stay unset until a
        /// session with device information exists.
        /// </summary>
        public string Model
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string SerialNumber
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string FirmwareVersion
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string HardwareVersion
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string SoftwareVersion
        {
            get => Get<string>();
            private set => Set(value);
        }

        /// <summary>
        /// Mirrors the "CurrentPowerUnit" app setting; SetCurrentPowerUnit changes both together.
        /// </summary>
        public string SelectedPowerUnit
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string ModelName => Resources.Resources.Model;
        public string FirmwareVersionName => Resources.Resources.FirmwareVersion;
        public string HardwareVersionName => Resources.Resources.HardwareVersion;
        public string SoftwareVersionName => Resources.Resources.SoftwareVersion;
        public string SerialNumberName => Resources.Resources.SerialNumber;
        public string OpmUserGuide => Resources.Resources.OpmUserGuide;

        /// <summary>
        /// Re-read from resources on every get so it follows the current language; iOS gets the
        /// text upper-cased, other platforms get it unchanged.
        /// </summary>
        public string OpmPowerUnits
        {
            get
            {
                opmPowerUnits = Resources.Resources.OpmPowerUnits;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    opmPowerUnits = opmPowerUnits.ToUpper();
                }
                return opmPowerUnits;
            }
        }

        public string DeviceInformation
        {
            get
            {
                deviceInformationTitle = Resources.Resources.DeviceInformation;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    deviceInformationTitle = deviceInformationTitle.ToUpper();
                }
                return deviceInformationTitle;
            }
        }

        public string Help
        {
            get
            {
                helpTitle = Resources.Resources.Help;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    helpTitle = helpTitle.ToUpper();
                }
                return helpTitle;
            }
        }

        public string PageTitle => Resources.Resources.DeviceSetting;
        public string DoneText => Resources.Resources.Done;
        public string DbmUnit => Resources.Resources.dBmUnit;
        public string WattUnit => Resources.Resources.WattUnit;

        public DeviceSettingsViewModel(ApplicationStates appStates, IOffJobResultService resultService, IMessageHub messageHub,
            IAppSettingsService appSettingsService, ILanguageService languageService)
            : base(messageHub)
        {
            this.appStates = appStates;
            this.resultService = resultService;
            this.appSettingsService = appSettingsService;
            this.languageService = languageService;

            GetUserGuideCommand = new Command(GetUserGuide);
            OnDoneClick = new Command(Done_Click);
            // Fills the device fields now if a session already exists; the subscription below
            // covers a session that opens after construction.
            UpdateProperties();
            Subscribe<OpmDeviceSessionOpened>(OnDeviceSessionOpened);
            // Takes whatever the settings service holds under this key, without checking it
            // against DbmUnit or WattUnit.
            SelectedPowerUnit = appSettingsService.GetAppServiceProperty("CurrentPowerUnit");
        }

        private void Done_Click()
        {
            appStates.PopModalState();
        }

        private void OnDeviceSessionOpened(OpmDeviceSessionOpened obj)
        {
            UpdateProperties();
        }

        private void UpdateProperties()
        {
            // With no session there is nothing to show, and the fields keep their previous values.
            if (resultService.Session == null)
            {
                return;
            }

            // Assignments are marshalled to the UI thread because bound views observe these
            // properties' change notifications.
            TaskRunner.Current.RunOnUiThread(() =>
            {
                Model = resultService.Session.DeviceInformation.Model;
                SerialNumber = resultService.Session.DeviceInformation.Serial;
                FirmwareVersion = resultService.Session.DeviceInformation.Firmware;
                HardwareVersion = resultService.Session.DeviceInformation.Hardware;
                SoftwareVersion = resultService.Session.DeviceInformation.Software;
            });
        }

        private void GetUserGuide(object parameter)
        {
            string user_guide_file = null;

            // The current language short name is upper-cased before matching, so "de" and "DE"
            // both select the German guide. "ZH" gives the Simplified Chinese guide only when the
            // language service reports that variant, and English otherwise; any language not
            // listed also gets English.
            switch (languageService.GetCurrentLanguageShortName().ToUpper())
            {
                case "ES":
                    user_guide_file = USER_MANUAL_ES_URL_LINK;
                    break;
                case "DE":
                    user_guide_file = USER_MANUAL_DE_URL_LINK;
                    break;
                case "RU":
                    user_guide_file = USER_MANUAL_RUS_URL_LINK;
                    break;
                case "FR":
                    user_guide_file = USER_MANUAL_FR_URL_LINK;
                    break;
                case "ZH":
                    user_guide_file = languageService.IsLanguageCodeSimplifiedChinese() ?
                        USER_MANUAL_ZH_HANS_URL_LINK : USER_MANUAL_EN_URL_LINK;
                    break;
                default:
                    user_guide_file = USER_MANUAL_EN_URL_LINK;
                    break;
            }

            // For example, a Spanish UI produces the common path followed by the Spanish file
            // name.
            string urlLink = URL_COMMON_PATH + user_guide_file;

            TaskRunner.Current.RunOnUiThread(async () =>
            {
                try
                {
                    // Without connectivity the user sees an alert instead of the launcher, and the
                    // method stops there.
                    if (!NetConnectivityExtension.IsConnected())
                    {
                        await appStates.DisplayAlert(Resources.Resources.GeneralError,
                            Resources.Resources.InternetNotAvailable,
                            Resources.Resources.Ok);
                        return;
                    }

                    await Launcher.OpenAsync(urlLink);
                }
                catch (Exception ex)
                {
                    // Exceptions from the alert or the launcher are logged here rather than
                    // propagated out of the UI-thread callback.
                    Log.LogException(this, ex);
                }
            });
        }

        /// <summary>
        /// Updates the bound property and stores the value under the same key the constructor
        /// reads, both on the UI thread.
        /// </summary>
        public void SetCurrentPowerUnit(string selectedPowerUnit)
        {
            TaskRunner.Current.RunOnUiThread(() =>
            {
                SelectedPowerUnit = selectedPowerUnit;
                appSettingsService.SetAppServiceProperty("CurrentPowerUnit", selectedPowerUnit);
            });
        }
    }
}
