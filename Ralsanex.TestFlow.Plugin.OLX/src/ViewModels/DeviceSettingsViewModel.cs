/*
 * Backs the device settings screen. It shows the connected device's model, serial number, firmware
 * and hardware versions, which it reads from the result service's session, plus the name of the
 * current Wi-Fi network. Its commands open the distance-unit page or the Wi-Fi settings modal,
 * close this modal, or open a user guide that matches the UI language in the browser. Device
 * fields are filled at construction and again whenever an OlxDeviceSessionOpened message arrives,
 * which also refreshes the Wi-Fi name. OnConnectedWifiUpdated messages are handled only between
 * SubscribeToWifiUpdates and UnsubscribeFromWifiUpdates.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Essentials;
using Xamarin.Forms;
using Easy.MessageHub;
using Ralsanex.Kernos;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using BaseViewModel = Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base.BaseViewModel;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
	public class DeviceSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// User guide file names, one per supported language; GetUserGuide appends the chosen one
        /// to urlCommonPath.
        /// </summary>
        private const string UserManual_DE_UrlLink = "User_Guide_OX1_German_(1.0.0.1).pdf";
        private const string UserManual_FR_UrlLink = "User_Guide_OX1_French_(1.0.0.1).pdf";
        private const string UserManual_ZH_Hant_UrlLink = "User_Guide_OX1_Traditional_Chinese_(1.0.0.1).pdf";
        private const string UserManual_ES_UrlLink = "User_Guide_OX1_Spanish_(1.0.0.1).pdf";
        private const string UserManual_PT_UrlLink = "User_Guide_OX1_Portuguese_(1.0.0.1).pdf";
        private const string UserManual_ZH_Hans_UrlLink = "User_Guide_OX1_Simplified_Chinese_(1.0.0.1).pdf";
        private const string UserManual_EN_UrlLink = "User_Guide_OX1_English_(1.0.0.1).pdf";

        /// <summary>
        /// Shared prefix of every user guide link; the file name is concatenated directly after it.
        /// </summary>
        private const string urlCommonPath = "https://docs.google.com/viewerng/viewer?url=https://documents.vendor.example/Products/UserGuides/";

        private readonly IOffJobResultService resultService;
        private readonly IDistanceUnitService distanceUnitService;
        private readonly IWifiService wifiService;
        private readonly IMessageHub messageHub;

        /// <summary>
        /// Readonly initializers run once per instance, so these texts keep the UI language that
        /// was active when the view model was created.
        /// </summary>
        private readonly string disabled = Resources.Resources.Disabled;
        private readonly string notConnected = Resources.Resources.NotConnected;

        /// <summary>
        /// Overwritten on every read of the matching title property; they only hold the last
        /// computed text.
        /// </summary>
        private string ox1SettingsTitle = string.Empty;
        private string deviceInformationTitle = string.Empty;
        private string helpTitle = string.Empty;

        private readonly ApplicationStates appStates;

        /// <summary>
        /// Token of the most recent Wi-Fi update subscription; only one is kept, so each
        /// SubscribeToWifiUpdates call should be matched by one UnsubscribeFromWifiUpdates before
        /// subscribing again.
        /// </summary>
        private Guid guidWifiUpdate;

        public ICommand OnDoneClick { get; set; }
        public ICommand GetUserGuideCommand { get; }
        public ICommand NavigateToDistanceUnitsCommand { get; }
        public ICommand NavigateToWifiSettingsCommand { get; }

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

        public string ModelName => Resources.Resources.Model;
        public string FirmwareVersionName => Resources.Resources.FirmwareVersion;
        public string HardwareVersionName => Resources.Resources.HardwareVersion;
        public string SerialNumberName => Resources.Resources.SerialNumber;
        public string OX1UserGuide => Resources.Resources.OX1UserGuide;
        public string DistanceUnits => Resources.Resources.DistanceUnits;

        /// <summary>
        /// Recomputed on each read from the resources and uppercased on iOS only; other platforms
        /// get the resource text as is.
        /// </summary>
        public string OX1DeviceSetting
        {
            get
            {
                ox1SettingsTitle = Resources.Resources.OX1DeviceSetting;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    ox1SettingsTitle = ox1SettingsTitle.ToUpper();
                }
                return ox1SettingsTitle;
            }
        }

        public string WiFi => Resources.Resources.WiFi;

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

        public string ConnectedWifiName
        {
            get => Get<string>();
            private set
            {
                // The comparison is case-insensitive, so changing "HomeNet" to "homenet" raises no
                // change notification and the stored casing stays as it was.
                if (string.Compare(ConnectedWifiName, value, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    Set(value);
                }
            }
        }

        public string PageTitle => Resources.Resources.OX1Setting;

        public string DoneText => Resources.Resources.Done;

		public DeviceSettingsViewModel(ApplicationStates appStates, IDistanceUnitService distanceUnitService, IMessageHub messageHub, IOffJobResultService resultService, IWifiService wifiService) : base(messageHub)
		{
            this.appStates = appStates;
            this.distanceUnitService = distanceUnitService;
            this.resultService = resultService;
            this.wifiService = wifiService;
            this.messageHub = messageHub;

            NavigateToDistanceUnitsCommand = new Command(NavigateToLinkDistanceUnitsPage);
            NavigateToWifiSettingsCommand = new Command(NavigateToWifiSettingsPage);
            GetUserGuideCommand = new Command(GetUserGuide);
            OnDoneClick = new Command(Done_Click);

            // Runs before the session subscription; if no session exists yet, the device fields
            // stay unset until OlxDeviceSessionOpened arrives.
            UpdateProperties();

            Subscribe<OlxDeviceSessionOpened>(OnDeviceSessionOpened);
        }

  		public void SubscribeToWifiUpdates()
		{
            // The handler stays active until UnsubscribeFromWifiUpdates passes this token back to
            // the hub.
            guidWifiUpdate = messageHub.Subscribe<OnConnectedWifiUpdated>(HandleUpdateConnectedWifiName);
		}

        public void UnsubscribeFromWifiUpdates()
        {
            messageHub.Unsubscribe(guidWifiUpdate);
        }

        private void Done_Click()
        {
            appStates.PopModalState();
        }

        /// <summary>
        /// Async void because the hub delegate returns void; the refresh completes after the
        /// handler has already returned to the hub.
        /// </summary>
        private async void HandleUpdateConnectedWifiName(OnConnectedWifiUpdated obj)
        {
            await UpdateConnectedWifiName();
        }

        private async void OnDeviceSessionOpened(OlxDeviceSessionOpened obj)
        {
            // The Wi-Fi name is awaited first, so device fields are updated only after the network
            // query finishes.
            await UpdateConnectedWifiName();
            UpdateProperties();
        }

        private void UpdateProperties()
        {
            // Without a session nothing is assigned, and the fields keep whatever values they had
            // before.
            if (resultService.Session != null)
            {
                Model = resultService.Session.DeviceInformation.Model;
                SerialNumber = resultService.Session.DeviceInformation.Serial;
                FirmwareVersion = resultService.Session.DeviceCommandService.DeviceConnectInfo.SoftwareVersion;
                HardwareVersion = resultService.Session.DeviceCommandService.DeviceConnectInfo.HardwareVersion;
            }
        }

        public async Task UpdateConnectedWifiName()
        {
            // A Down state shows the disabled text without querying the network; any other state
            // goes through GetConnectedWifiName.
            ConnectedWifiName = wifiService.WifiState == WlanState.Down ? disabled : await GetConnectedWifiName();
        }

        private async Task<string> GetConnectedWifiName()
        {
            string wifiName = notConnected;

            // WifiState is tested as a bit set: the network is queried only if the Connected bit
            // is present, whatever other bits are set.
            if ((wifiService.WifiState & WlanState.Connected) != 0)
            {
                WifiNetwork network = await wifiService.GetConnectedNetworkAsync();

                // A null network, one equal to WifiNetwork.Empty, or one with an empty SSID all
                // leave the not-connected text.
                if (network != null && network.CompareTo(WifiNetwork.Empty) != 0 && !string.IsNullOrEmpty(network.Ssid))
                {
                    wifiName = network.Ssid;
                }
            }

            return wifiName;
        }

        /// <summary>
        /// Gets a short version of the unit string to use in the UI.
        /// </summary>
        private static string ToShortString(Unit unit)
        {
            // Kilometer and Meter map to the metric short text, Mile and Foot to the imperial one;
            // any other unit falls through to its general string conversion.
            switch (unit)
            {
                case Unit.Kilometer:
                case Unit.Meter:
                    return Resources.Resources.MetricShort;

                case Unit.Mile:
                case Unit.Foot:
                    return Resources.Resources.ImperialShort;
            }

            return Ralsanex.Kernos.Convert.ToString(unit);
        }

		private void NavigateToLinkDistanceUnitsPage()
		{
			appStates.PushApplicationState(ApplicationStates.Page.DistanceUnits);
		}

		private void NavigateToWifiSettingsPage()
		{
            // The download sequence is stopped before the Wi-Fi settings modal is pushed.
            resultService.StopDownloadSequence();
			appStates.PushModalState(ApplicationStates.ModalPage.WifiSettings);
		}

		private void GetUserGuide(object parameter)
		{
            string userManualLocalization;

            // The two-letter code is uppercased before matching, so "de" from a German culture
            // selects the German guide.
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper())
            {
                case "DE":
                    userManualLocalization = UserManual_DE_UrlLink;
                    break;
                case "FR":
                    userManualLocalization = UserManual_FR_UrlLink;
                    break;
                case "ZH":
                    // Only the exact culture name "zh-CN" selects Simplified Chinese; any other
                    // Chinese culture, such as "zh-TW", gets Traditional Chinese.
                    userManualLocalization = (CultureInfo.CurrentUICulture.Name == "zh-CN") ? UserManual_ZH_Hans_UrlLink : UserManual_ZH_Hant_UrlLink;
                    break;
                case "ES":
                    userManualLocalization = UserManual_ES_UrlLink;
                    break;
                case "PT":
                    userManualLocalization = UserManual_PT_UrlLink;
                    break;
                default:
                    // Any language not listed, for example Italian, falls back to the English
                    // guide.
                    userManualLocalization = UserManual_EN_UrlLink;
                    break;
            }

            var urlLink = urlCommonPath + userManualLocalization;

			// The browser is opened on the UI thread, and any exception from it is logged instead
			// of reaching the command caller.
			TaskRunner.Current.RunOnUiThread(async () =>
			{ 
				try
				{
					await Browser.OpenAsync(urlLink);
				}
				catch (Exception ex)
				{
					Log.LogException(this, ex);
				}
			});
		}
	}
}
