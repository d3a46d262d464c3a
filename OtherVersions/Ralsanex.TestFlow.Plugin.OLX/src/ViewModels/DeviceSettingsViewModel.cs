/*
 * Backs the device settings screen: it shows the connected device's model, serial number and
 * firmware and hardware versions, the current Wi-Fi name, and opens a user guide that matches the
 * UI language. Device fields come from the result service's session. They are filled at
 * construction and again when a session-opened message arrives, which also refreshes the Wi-Fi
 * name. Wi-Fi change messages are handled only between SubscribeToWifiUpdates and
 * UnsubscribeFromWifiUpdates, which the owning page must call in pairs. Commands navigate by
 * pushing or popping states on the shared application states object.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    using Base;
    using Easy.MessageHub;
    using Events;
    using Extensions;
    using Interaction;
    using Ralsanex.Kernos;
    using Ralsanex.Mvvm;
    using Ralsanex.Olx.DeviceApi;
    using Ralsanex.Olx.Core;
    using Ralsanex.Olx.Core.Models;
    using Ralsanex.TestFlow.Plugin.OLX.Resources;
    using Ralsanex.TestFlow.Plugin.OLX.Services;
    using System;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class DeviceSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Guide file names that GetUserGuide appends to urlCommonPath. The two Chinese entries are
        /// chosen by full culture name, not by language alone.
        /// </summary>
        const string UserManual_DE_UrlLink = "User_Guide_OX1_German_(1.0.0.1).pdf";
        const string UserManual_FR_UrlLink = "User_Guide_OX1_French_(1.0.0.1).pdf";
        const string UserManual_ZH_Hant_UrlLink = "User_Guide_OX1_Traditional_Chinese_(1.0.0.1).pdf";

        const string UserManual_ES_UrlLink = "User_Guide_OX1_Spanish_(1.0.0.1).pdf";
        const string UserManual_PT_UrlLink = "User_Guide_OX1_Portuguese_(1.0.0.1).pdf";
        const string UserManual_ZH_Hans_UrlLink = "User_Guide_OX1_Simplified_Chinese_(1.0.0.1).pdf";
        const string UserManual_EN_UrlLink = "User_Guide_OX1_English_(1.0.0.1).pdf";

        /// <summary>
        /// Base location that every guide file name is appended to. It must keep its trailing
        /// slash, because GetUserGuide joins the two strings without adding a separator.
        /// </summary>
        const string urlCommonPath = "https://documents.vendor.example/Products/UserGuides/";
        /// <summary>
        /// Localized texts are captured once, when the view model is created, so a later change of
        /// UI language does not update them.
        /// </summary>
        private readonly string disabled = Resources.Disabled;
        private readonly string notConnected = Resources.NotConnected;

        private readonly IOffJobResultService resultService;
        private readonly IDistanceUnitService distanceUnitService;
        private readonly IWifiService wifiService;
        private readonly IMessageHub messageHub;
        private readonly ApplicationStates appStates;
        private string ox1SettingsTitle = string.Empty;
        private string deviceInformationTitle = string.Empty;
        private string helpTitle = string.Empty;
        /// <summary>
        /// Token returned by the message hub for the Wi-Fi subscription. It stays Guid.Empty until
        /// SubscribeToWifiUpdates runs.
        /// </summary>
        private Guid guidWifiUpdate;

        public ICommand OnDoneClick { get; set; }

        public ICommand GetUserGuideCommand { get; }
        public ICommand NavigateToDistanceUnitsCommand { get; }
        public ICommand NavigateToWifiSettingsCommand { get; }
        public string Model { get => Get<string>(); private set => Set(value); }
        public string SerialNumber { get => Get<string>(); private set => Set(value); }
        public string FirmwareVersion { get => Get<string>(); private set => Set(value); }
        public string HardwareVersion { get => Get<string>(); private set => Set(value); }

        public string ModelName => Resources.Model;
        public string FirmwareVersionName => Resources.FirmwareVersion;
        public string HardwareVersionName => Resources.HardwareVersion;
        public string SerialNumberName => Resources.SerialNumber;
        public string OX1UserGuide => Resources.OX1UserGuide;
        public string DistanceUnits => Resources.DistanceUnits;

        public string OX1DeviceSetting
        {
            get
            {
                // The backing field is overwritten on every read. The resource text is fetched
                // again each time and upper-cased only on iOS; other platforms get it unchanged.
                ox1SettingsTitle = Resources.OX1DeviceSetting;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    ox1SettingsTitle = ox1SettingsTitle.ToUpper();
                }
                return ox1SettingsTitle;
            }
        }
        public string WiFi => Resources.WiFi;

        /// <summary>
        /// Built the same way as OX1DeviceSetting, on every read.
        /// </summary>
        public string DeviceInformation
        {
            get
            {
                deviceInformationTitle = Resources.DeviceInformation;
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
                helpTitle = Resources.Help;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    helpTitle = helpTitle.ToUpper();
                }
                return helpTitle;
            }
        }

        public string ConnectedWifiName 
        { 
            get => Get<string>();
            private set
            {
                // The comparison ignores case under the invariant culture. For example, "HomeNet"
                // replacing "homenet" is skipped and raises no change; only a genuinely different
                // name reaches Set.
                if (string.Compare(ConnectedWifiName, value, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    Set(value);
                }
            }
        }

        public string PageTitle => Resources.OX1Setting;

        public string DoneText => Resources.Done;

        public DeviceSettingsViewModel(
            ApplicationStates appStates,
            IDistanceUnitService distanceUnitService,
            IMessageHub messageHub,
            IOffJobResultService resultService,
            IWifiService wifiService) : base(messageHub)
        {
            this.appStates = appStates;
            this.distanceUnitService = distanceUnitService;
            this.resultService = resultService;
            this.wifiService = wifiService;
            this.messageHub = messageHub;
            this.NavigateToDistanceUnitsCommand = new Command(this.NavigateToLinkDistanceUnitsPage);
            this.NavigateToWifiSettingsCommand = new Command(this.NavigateToWifiSettingsPage);
            this.GetUserGuideCommand = new Command(this.GetUserGuide);
            this.OnDoneClick = new Command(Done_Click);
            // Fills the device fields now if a session already exists. Otherwise they stay unset
            // until OlxDeviceSessionOpened arrives.
            this.UpdateProperties();
            // Subscriptions
            this.Subscribe<OlxDeviceSessionOpened>(OnDeviceSessionOpened);
        }

        public void SubscribeToWifiUpdates()
        {
            // Subscribes directly on the hub and keeps the token so the page can detach later.
            // Calling this twice without UnsubscribeFromWifiUpdates replaces the token, so only
            // the newer subscription can be removed here.
            guidWifiUpdate = messageHub.Subscribe<OnConnectedWifiUpdated>(HandleUpdateConnectedWifiName);
        }

        public void UnsubscribeFromWifiUpdates()
        {
            messageHub.Unsubscribe(guidWifiUpdate);
        }

        private void Done_Click()
        {
            // Pops the top modal state off the shared application states.
            this.appStates.PopModalState();
        }

        /// <summary>
        /// Message-handler form of UpdateConnectedWifiName. Because it is async void, it returns to
        /// the hub before the lookup finishes.
        /// </summary>
        private async void HandleUpdateConnectedWifiName(OnConnectedWifiUpdated obj)
        {
            await this.UpdateConnectedWifiName();
        }

        private async void OnDeviceSessionOpened(OlxDeviceSessionOpened obj)
        {
            // The Wi-Fi name is refreshed first; the device fields are then re-read from the newly
            // opened session.
            await this.UpdateConnectedWifiName();
            this.UpdateProperties();
        }

        private void UpdateProperties()
        {
            // Without a session nothing is changed, so earlier values stay visible.
            if (this.resultService.Session != null)
            {
                this.Model = this.resultService.Session.DeviceInformation.Model;
                this.SerialNumber = this.resultService.Session.DeviceInformation.Serial;
                // The versions come from the command service's connect info, while model and
                // serial come from the device information.
                this.FirmwareVersion = this.resultService.Session.DeviceCommandService.DeviceConnectInfo.SoftwareVersion;
                this.HardwareVersion = this.resultService.Session.DeviceCommandService.DeviceConnectInfo.HardwareVersion;
            }
        }

        /// <summary>
        /// Public so the page can refresh on demand. Disabled is matched exactly; any other state
        /// is resolved by GetConnectedWifiName.
        /// </summary>
        public async Task UpdateConnectedWifiName()
        {
            if (this.wifiService.WifiState == Ralsanex.Olx.Core.Models.WlanState.Disabled)
            {
                this.ConnectedWifiName = this.disabled;
            }
            else
            {
                this.ConnectedWifiName = await this.GetConnectedWifiName();
            }
        }

        private async Task<string> GetConnectedWifiName()
        {
            // Defaults to the not-connected text. That text is returned unless the state carries
            // the Connected flag and the service reports a real network with an SSID.
            string wifiName = this.notConnected;

            // WifiState is tested as a set of flags, so a state that combines Connected with other
            // bits still counts as connected.
            if ((this.wifiService.WifiState & Ralsanex.Olx.Core.Models.WlanState.Connected) != 0)
            {
                WifiNetwork connectedWifiNetwork = await this.wifiService.GetConnectedNetworkAsync();
                // Rejects null, a network that compares equal to WifiNetwork.Empty, and an empty
                // SSID. Any of these leaves the not-connected text in place.
                if (connectedWifiNetwork != null && connectedWifiNetwork.CompareTo(WifiNetwork.Empty) != 0 && !string.IsNullOrEmpty(connectedWifiNetwork.Ssid))
                {
                    wifiName = connectedWifiNetwork.Ssid;
                }
            }
            return wifiName;
        }

        /// <summary>
        /// Maps metric units to the metric short label and imperial units to the imperial label.
        /// Any other unit falls back to its Kernos text form.
        /// </summary>
        private static string ToShortString(Unit unit)
        {
            switch (unit)
            {
                case Unit.Meter:
                case Unit.Kilometer:
                    return Resources.MetricShort;

                case Unit.Foot:
                case Unit.Mile:
                    return Resources.ImperialShort;

                default:
                    return Ralsanex.Kernos.Convert.ToString(unit);
            }
        }

        private void NavigateToLinkDistanceUnitsPage()
        {
            this.appStates.PushApplicationState(ApplicationStates.Page.DistanceUnits);
        }

        private void NavigateToWifiSettingsPage()
        {
            // When selecting WIFI Settings, cancel Download_Sequence and navigate to WifiSettings
            this.resultService.StopDownloadSequence();
            this.appStates.PushModalState(ApplicationStates.ModalPage.WifiSettings);
        }

        private void GetUserGuide(object parameter)
        {
            string language, urlLink;
            // Picks the guide by the two-letter UI language, upper-cased for matching. For
            // example, "de-AT" gives DE and the German guide, while an unlisted language such as
            // Italian gets the English guide.
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper())
            {
                case "DE":
                    {
                        language = UserManual_DE_UrlLink;
                        break;
                    }
                case "FR":
                    {
                        language = UserManual_FR_UrlLink;
                        break;
                    }
                case "ZH":
                    {
                        // Only the exact name zh-CN selects the Simplified Chinese guide. Any
                        // other Chinese culture, such as zh-SG or zh-TW, gets the Traditional one.
                        if ((CultureInfo.CurrentUICulture.Name == "zh-CN"))
                            language = UserManual_ZH_Hans_UrlLink;
                        else
                            language = UserManual_ZH_Hant_UrlLink;
                        break;
                    }
                case "ES":
                    {
                        language = UserManual_ES_UrlLink;
                        break;
                    }
                case "PT":
                    {
                        language = UserManual_PT_UrlLink;
                        break;
                    }
                default:
                    {
                        language = UserManual_EN_UrlLink;
                        break;
                    }
            }
            urlLink = urlCommonPath + language;
            // The alert and the launcher are UI operations, so they are dispatched to the UI
            // thread. The command itself returns without waiting for them.
            TaskRunner.Current.RunOnUiThread(async () =>
            {
                try
                {
                    // Connectivity is checked first so the user sees an alert instead of a launch
                    // that cannot load.
                    if (!NetConnectivityExtension.IsConnected())
                    {
                        // show No Internet Connection alert on click with internet absence                        
                        await appStates.DisplayAlert(Resources.GeneralError, Resources.NoInternetMessage, Resources.Ok);
                        return;
                    }
                    await Launcher.OpenAsync(urlLink);
                }
                catch (Exception ex)
                {
                    // Any failure in the alert or the launch is logged and swallowed, so the
                    // dispatched work never throws into the UI.
                    Log.LogException(this, ex);
                }
            });
        }
    }
}
