/*
 * Backs the Wi-Fi settings screen by mirroring the Wi-Fi service into bindable flags and three
 * network groups: available, saved and connected. After SubscribeToWifiUpdates, each
 * WifiStateChanged event runs UpdateWifiStatusAsync. It tracks turning up or down, empties the
 * lists when the radio is down, and on scan results rebuilds the lists and calls
 * CheckConnectionStatus. A connection request arms a countdown in the service's
 * ConnectionCheckCount, spent one scan at a time until the requested network shows as connected or
 * an error is shown. The doNotChangeWifi flag lets state from the service move the switch without
 * the setter sending a command back.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Commands;
    using Easy.MessageHub;
    using Interaction;
    using Ralsanex.Olx.Core.Models;
    using Ralsanex.TestFlow.Plugin.OLX.Services;
    
    using Services;
    using Views;
    using Xamarin.Forms;

    using ViewModels.Base;

    public class WifiSettingsViewModel : BaseViewModel
    {
        private readonly IOffJobResultService offJobResultService;
        private readonly ApplicationStates appStates;
        private readonly IWifiService wifiService;

        private List<WifiNetwork> scannedNetworkList;
        /// <summary>
        /// Scratch lists filled by UpdateAllNetworkListsAsync and published to the bindable
        /// properties by UpdateNetworkListParams.
        /// </summary>
        private List<WifiNetwork> availableNetworksList;
        private List<WifiNetwork> savedNetworksList;

        /// <summary>
        /// Network whose connection CheckConnectionStatus is waiting to confirm; reset to null when
        /// an attempt succeeds or fails.
        /// </summary>
        private WifiNetwork requestedNetwork;

        /// <summary>
        /// While true, the IsWifiOn setter only stores the value and sends no command to the
        /// service.
        /// </summary>
        private bool doNotChangeWifi;
        /// <summary>
        /// Direction of the last switch change made through IsWifiOn. UpdateWifiStatusAsync uses it
        /// to set the switch while the radio is not down.
        /// </summary>
        private bool isTurningDown;

        /// <summary>
        /// The ForgetSavedWifiCommand allows user to forget the saved wifi network. 
        /// </summary>
        public ICommand ForgetSavedWifiCommand { get; }

        public IAsyncCommand ConnectToWifiCommand { get; }

        public ICommand GoBackToSettingsCommand { get; }

        public bool IsUiEnabled
        {
            get => Get<bool>();
            set
            {
                // The setters below follow the same pattern: comparing with the getter first means
                // an unchanged value never reaches Set.
                if (value != IsUiEnabled)
                {
                    Set(value);
                }
            }
        }

        public bool IsWifiOn
        {
            get => Get<bool>();
            set
            {
                if (value != IsWifiOn)
                {
                    // The value is stored before the service call, and the calls are not awaited.
                    // Example: switching off stores false, starts TurnWifiDownAsync and sets
                    // isTurningDown, so later states that are not down keep the switch off.
                    Set(value);

                    if (doNotChangeWifi)
                    {
                        return;
                    }

                    if (value)
                    {
                        wifiService.TurnWifiUpAsync();
                        isTurningDown = false;
                    }
                    else
                    {
                        wifiService.TurnWifiDownAsync();
                        isTurningDown = true;
                    }
                }
            }
        }

        public bool IsTurningUpOrDown
        {
            get => Get<bool>();
            set
            {
                if (value != IsTurningUpOrDown)
                {
                    Set(value);
                }
            }
        }

        //*************************************************************
        // Header text
        //*************************************************************

        public string TitleOx1Wifi => Resources.Resources.Ox1Wifi;

        public string TitleSettings => Resources.Resources.Settings;

        public bool IsScanning
        {
            get => Get<bool>();
            private set
            {
                Set(value);
            }
        }

        public bool IsConnecting
        {
            get => Get<bool>();
            set
            {
                if (value != IsConnecting)
                {
                    Set(value);
                    // The rest of the screen is disabled for as long as a connection attempt runs.
                    IsUiEnabled = !value;
                }
            }
        }

        //*************************************************************
        // Network list and labels
        //*************************************************************
        private string availableNetworksTitle = string.Empty;
        private string connectedNetworksTitle = string.Empty;
        private string savedNetworksTitle = string.Empty;

        public string TitleAvailableNetworks
        {
            // Read from resources on each get and upper-cased on iOS; the backing field only holds
            // the last result. The two titles below work the same way.
            get
            {
                availableNetworksTitle = Resources.Resources.AvailableNetworks;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    availableNetworksTitle = availableNetworksTitle.ToUpper();
                }

                return availableNetworksTitle;
            }
        }

        public string TitleConnectedNetworks
        {
            get
            {
                connectedNetworksTitle = Resources.Resources.CurrentConnectedNetwork;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    connectedNetworksTitle = connectedNetworksTitle.ToUpper();
                }

                return connectedNetworksTitle;
            }
        }

        public string TitleSavedNetworks
        {
            get
            {
                savedNetworksTitle = Resources.Resources.AvailableConfiguredNetworks;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    savedNetworksTitle = savedNetworksTitle.ToUpper();
                }

                return savedNetworksTitle;
            }
        }

        public bool ShowAvailableNetworks
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool ShowConnectedNetwork
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool ShowSavedNetworks
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public List<WifiNetwork> AvailableNetworksList
        {
            get => Get<List<WifiNetwork>>();
            private set => Set(value);
        }

        public WifiNetwork ConnectedNetwork
        {
            get => Get<WifiNetwork>();
            private set => Set(value);
        }

        public List<WifiNetwork> SavedNetworksList
        {
            get => Get<List<WifiNetwork>>();
            private set => Set(value);
        }

        public WifiSettingsViewModel(ApplicationStates appStates,
                                     IWifiService wifiService,
                                     IOffJobResultService offJobResultService,
                                     IMessageHub messageHub)
            : base(messageHub)
        {
            this.appStates = appStates;
            this.offJobResultService = offJobResultService;

            this.wifiService = wifiService;
            ConnectToWifiCommand = new AsyncCommand<WifiNetwork>(ConnectToWifiAsync);

            ForgetSavedWifiCommand = new Command<WifiNetwork>(ForgetSavedWifiAsync);

            GoBackToSettingsCommand = new Command(GoBackToSettings);

            scannedNetworkList = new List<WifiNetwork>();
            availableNetworksList = new List<WifiNetwork>();
            savedNetworksList = new List<WifiNetwork>();
            AvailableNetworksList = new List<WifiNetwork>();
            SavedNetworksList = new List<WifiNetwork>();
            IsUiEnabled = true;

            isTurningDown = false;
            // doNotChangeWifi wraps the initial read so that showing the current radio state sends
            // no turn-up or turn-down command.
            doNotChangeWifi = true;
            IsWifiOn = wifiService.IsWifiUp();
            doNotChangeWifi = false;

            // With a zero count, a pending check gives up at the first scan result that doesn't
            // show the requested network, unless ConnectToWifiAsync raises the count first.
            wifiService.ConnectionCheckCount = 0;

            ConnectedNetwork = wifiService.ConnectedNetwork;
            ShowConnectedNetwork = IsWifiOn && ConnectedNetwork != null ? true : false;
        }

        /// <summary>
        /// WifiStateChanged is a plain event, not a hub subscription, so Dispose doesn't remove it.
        /// Each call here needs a matching UnsubscribeFromWifiUpdates.
        /// </summary>
        public void SubscribeToWifiUpdates()
        {
            wifiService.WifiStateChanged += WifiService_WifiStateUpdated;
        }

        public void UnsubscribeFromWifiUpdates()
        {
            wifiService.WifiStateChanged -= WifiService_WifiStateUpdated;
        }

        private void GoBackToSettings(object obj)
        {
            GoBack();
        }

        private async Task ConnectToWifiAsync(WifiNetwork selectedWifiNetwork)
        {
            // Needs a result service with a session, Wi-Fi on and a network; otherwise nothing
            // happens.
            if (offJobResultService == null || offJobResultService.Session == null || !IsWifiOn || selectedWifiNetwork == null)
            {
                return;
            }

            // Attempt to join the selected Wifi network
            if (!selectedWifiNetwork.Secured || selectedWifiNetwork.Saved)
            {
                // no new password required
                var wifiConnRequest = new WifiConnRequest
                {
                    Ssid = selectedWifiNetwork.Ssid,
                    Auth = selectedWifiNetwork.Auth,
                    NewPsk = null
                };

                // The countdown starts at the service's maximum, and requestedNetwork is recorded
                // so scan results after the connect call can confirm or fail the attempt. The scan
                // is started to produce those results.
                IsConnecting = true;
                wifiService.ConnectionCheckCount = wifiService.MaxConnectionCheckCount;
                requestedNetwork = selectedWifiNetwork;
                await wifiService.ConnectToWifiAsync(wifiConnRequest);
                await wifiService.BeginWifiScanAsync();
                IsScanning = true;
            }
            else
            {
                GoToPasswordPageAsync(selectedWifiNetwork);
            }
        }

        private void GoToPasswordPageAsync(WifiNetwork wifiNetwork)
        {
            // The password page reads the network from the service. On iOS it is a pushed modal
            // page. On Android a popup is shown only in on-job mode or when the top modal page is
            // WifiSettingsPage, and otherwise nothing opens.
            wifiService.SelectedWifiNetwork = wifiNetwork;

            if (Device.RuntimePlatform == Device.iOS)
            {
                appStates.PushModalState(ApplicationStates.ModalPage.WifiPassword);
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                if (appStates.AppMode == ApplicationStates.ApplicationMode.Onjob ||
                    ((appStates.GetNavigationPage().Navigation.ModalStack.Count != 0) &&
                     (appStates.GetNavigationPage().Navigation.ModalStack.Last().GetType() ==
                        typeof(WifiSettingsPage))))
                {
                    appStates.CurrentPopupPage = ApplicationStates.PopupPage.WifiPasswordPopup;
                }
            }
        }

        private void ForgetSavedWifiAsync(WifiNetwork networkToForget)
        {
            if (networkToForget == null || offJobResultService == null || offJobResultService.Session == null ||
                !IsWifiOn)
            {
                return;
            }

            // Only stores the network and opens the confirmation popup; the network is not
            // forgotten here.
            wifiService.NetworkToForget = networkToForget;

            appStates.CurrentPopupPage = ApplicationStates.PopupPage.ForgetWifiPopup;
        }

        private void CheckConnectionStatus()
        {
            // A request held by the service is taken over here and cleared in the service, so it
            // starts being tracked only once.
            if (wifiService.RequestedNetwork != null)
            {
                IsConnecting = true;
                requestedNetwork = wifiService.RequestedNetwork;
                wifiService.RequestedNetwork = null;
            }

            // Each scan result spends one count. Example: with a count of 2 and the network still
            // absent, two scans bring it to 1 and then 0, and the third scan shows the error. A
            // scan that shows the network connected ends the attempt at once.
            if (IsConnecting)
            {
                if (wifiService.ConnectedNetwork != null && wifiService.ConnectedNetwork.Ssid == requestedNetwork.Ssid)
                {
                    IsConnecting = false;
                    requestedNetwork = null;
                }
                else
                {
                    if (wifiService.ConnectionCheckCount == 0)
                    {
                        FlagErrorMessage(requestedNetwork);

                        IsConnecting = false;
                        requestedNetwork = null;
                    }
                    else
                    {
                        wifiService.ConnectionCheckCount--;
                    }
                }
            }
        }

        private void FlagErrorMessage(WifiNetwork requestedNetwork)
        {
            // The alert is shown on the main thread. The lambda captures the parameter, which
            // hides the field, so clearing the field right after the call doesn't affect it.
            // Secured networks reopen the password page once the alert is closed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var msg = string.Format(Resources.Resources.UnableToJoinNetwork, requestedNetwork.Ssid);
                await appStates.DisplayAlert(msg, string.Empty, Resources.Resources.Ok);

                if (requestedNetwork.Secured)
                {
                    GoToPasswordPageAsync(requestedNetwork);
                }
            });
        }

        private async void WifiService_WifiStateUpdated(object sender, System.EventArgs e)
        {
            // async void matches the event handler signature.
            await UpdateWifiStatusAsync();
        }

        private async Task UpdateWifiStatusAsync()
        {
            // WifiState is a flag set, and either transition bit means the radio is changing, so
            // scanning is hidden.
            if ((wifiService.WifiState & WlanState.TurningUp) != 0 ||
                (wifiService.WifiState & WlanState.TurningDown) != 0)
            {
                IsTurningUpOrDown = true;
                IsScanning = false;
            }
            else
            {
                IsTurningUpOrDown = false;

                // Only the exact Down state clears everything: the switch is forced off without a
                // command, connecting and scanning end, and empty lists are published.
                if (wifiService.WifiState == WlanState.Down)
                {
                    doNotChangeWifi = true;
                    isTurningDown = false;
                    IsWifiOn = false;
                    doNotChangeWifi = false;
                    IsConnecting = false;
                    IsScanning = false;
                    RenewAllNetworkLists();
                    UpdateNetworkListParams();
                }
                else
                {
                    doNotChangeWifi = true;
                    // Outside Down, the switch follows the last direction asked through the
                    // setter, and the lists are rebuilt only once scan results are available.
                    IsWifiOn = !isTurningDown;
                    doNotChangeWifi = false;
                    IsScanning = true;

                    if ((wifiService.WifiState & WlanState.ScanResultsAvail) != 0)
                    {
                        await UpdateAllNetworkListsAsync();
                        IsScanning = false;
                        CheckConnectionStatus();
                    }
                }
            }
        }

        private async Task UpdateAllNetworkListsAsync()
        {
            scannedNetworkList = await wifiService.GetScannedNetworksAsync();

            // A null scan keeps the current lists.
            if (scannedNetworkList == null)
            {
                return;
            }

            RenewAllNetworkLists();

            // Each network lands in one place, tested in this order: a connected one becomes the
            // service's ConnectedNetwork, else a saved one goes to the saved list, else to the
            // available list. With several connected, the last one wins.
            foreach (var item in scannedNetworkList)
            {
                if (item.Connected)
                {
                    wifiService.ConnectedNetwork = item;
                }
                else if (item.Saved)
                {
                    savedNetworksList.Add(item);
                }
                else
                {
                    availableNetworksList.Add(item);
                }
            }

            UpdateNetworkListParams();
        }

        private void RenewAllNetworkLists()
        {
            // New list instances make Set see a change, because List<T> compares by reference, so
            // the page is notified each time the lists are published.
            availableNetworksList = new List<WifiNetwork>();
            savedNetworksList = new List<WifiNetwork>();
            wifiService.ConnectedNetwork = null;
        }

        private void UpdateNetworkListParams()
        {
            AvailableNetworksList = availableNetworksList;
            SavedNetworksList = savedNetworksList;
            ConnectedNetwork = wifiService.ConnectedNetwork;
            wifiService.UpdateConnectedWifiName();

            // With Wi-Fi off every section is hidden, whatever the counts.
            ShowAvailableNetworks = IsWifiOn && AvailableNetworksList.Count > 0 ? true : false;
            ShowSavedNetworks = IsWifiOn && SavedNetworksList.Count > 0 ? true : false;
            ShowConnectedNetwork = IsWifiOn && ConnectedNetwork != null ? true : false;
        }

        internal void GoBack()
        {
            // Downloads restart on leaving the page. In on-job mode the device settings modal is
            // pushed again after this one is popped.
            offJobResultService.StartDownloadSequence();
            appStates.PopModalState();

            if (appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
            {
                appStates.PushModalState(ApplicationStates.ModalPage.DeviceSettings);
            }
        }
    }
}
