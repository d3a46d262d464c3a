using Ralsanex.Olx.Core.Encoding;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Easy.MessageHub;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    /// <summary>
    /// Represents a view model for password view
    /// </summary>
    public class WifiPasswordViewModel : BaseViewModel
    {
        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService resultService;
        private readonly IWifiService wifiService;
        /// <summary>
        /// Set only by Connect, so state events that arrive without a pending connect are ignored
        /// on iOS.
        /// </summary>
        private bool isConnectPressed;

        /// <summary>
        /// Command to navigate back to the settings page if either prompted or
        /// the back arrow on the application bar is pressed
        /// </summary>
        public Command NavigateToWifiSettingsCommand { get; }

        /// <summary>
        /// Command to attempt connect to OX1
        /// </summary>
        public Command ConnectToWifiCommand { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is attempting
        /// connection to OX1
        /// </summary>
        public bool IsConnecting
        {
            get { return Get<bool>(); }
            set
            {
                Set(value);

                UpdatePromptText();

                // Both commands depend on IsConnecting, so their enabled state is refreshed
                // whenever it changes.
                NavigateToWifiSettingsCommand.ChangeCanExecute();
                ConnectToWifiCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Cancel button displayed in the password entry view
        /// </summary>
        public string TitleCancel => Resources.Resources.Cancel;

        /// <summary>
        /// Connect button that allows for user to connect to wifi network
        /// </summary>
        public string TitleConnect => Resources.Resources.Connect;

        /// <summary>
        /// Password page title
        /// </summary>
        public string PasswordPageTitle => Resources.Resources.PasswordPageTitle;

        /// <summary>
        ///  Title for SHOW PASSWORD
        /// </summary>
        public string ShowPassword => Resources.Resources.ShowPassword;

        /// <summary>
        /// Requests the password from the user to connect to the network
        /// </summary>
        public string PasswordEntryText
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the network selected by the user that they want to connect to
        /// </summary>
        public WifiNetwork SelectedWifiNetwork
        {
            get { return Get<WifiNetwork>(); }
            set
            {
                Set(value);

                UpdatePromptText();
            }
        }

        /// <summary>
        /// Gets the prompt text that includes the ssid of the network selected by the
        /// user for display in the view
        /// </summary>
        public string PromptText
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public WifiPasswordViewModel(ApplicationStates appStates, IOffJobResultService resultService, IWifiService wifiService, IMessageHub hub) : base(hub)
        {
            this.appStates          = appStates;
            this.wifiService        = wifiService;
            this.resultService      = resultService;

            // The selection is taken once and cleared on the service, so a later page will not
            // reuse it.
            this.SelectedWifiNetwork        = this.wifiService.SelectedWifiNetwork;
            this.wifiService.SelectedWifiNetwork = null;
            // The retry counter starts at zero; Connect later sets it to the service maximum.
            this.wifiService.ConnectionCheckCount = 0;

            this.NavigateToWifiSettingsCommand  =  new Command(NavigateToWifiSettings, canExecute: () => !this.IsConnecting);
            this.ConnectToWifiCommand           =  new Command(ConnectToWifiAsync, canExecute: () => !this.IsConnecting);

            // Default the connecting state and the password entry
            this.IsConnecting       = false;
            this.PasswordEntryText  = string.Empty;

            this.UpdatePromptText();
            wifiService.WifiStateChanged += WifiService_WifiStateChanged;
        }

        /// <summary>
        /// Wifi hard state changed event handler
        /// </summary>
        /// <param name="sender">The WifiService's instance</param>
        /// <param name="e">The event argument</param>
        private async void WifiService_WifiStateChanged(object sender, WlanStateEventArgs e)
        {
            // Only iOS has (WlanConnStateOn) event to check if wifi is connected
            if (Device.RuntimePlatform == Device.iOS && 
                ((this.wifiService.WifiState & WlanState.Connected) != 0)) 
            {
                WifiNetwork networkConnected = await this.wifiService.GetConnectedNetworkAsync();
                if (this.isConnectPressed)
                {
                    // Success means some network is joined and its SSID matches the chosen one.
                    // Any other network counts as a retry.
                    if (networkConnected.CompareTo(WifiNetwork.Empty) != 0    && 
                        networkConnected.Ssid == this.SelectedWifiNetwork.Ssid)
                    {
                        this.isConnectPressed = false;
                        NavigateToWifiSettings();
                        return; 
                    }
                    // Keep checking until the check count runs out before
                    // alerting user on joining network failure.
                    else if (this.wifiService.ConnectionCheckCount == 0)
                    {
                        this.isConnectPressed = false;
                        FlagErrorMessage();
                    }
                    else
                    {
                        this.wifiService.ConnectionCheckCount--;
                    }
                }
            }

            // Android's wifi scan results are sorted by signal strength,
            // so just display the network screen once we have the state
            // back to disconnect-down state. Otherwise, users can connect
            // to any network while scanning is still occurring. The
            // password view will be interrupted.
            else if (this.wifiService.WifiState == WlanState.Up &&
                    Device.RuntimePlatform == Device.Android)
            {
                // Android returns to the network list as soon as the state is back to
                // disconnected.
                NavigateToWifiSettings();
            }
        }

        /// <summary>
        /// Displays a error message if fail to connect to the network
        /// </summary>
        private void FlagErrorMessage()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                string message = string.Format(Resources.Resources.UnableToJoinNetwork, this.SelectedWifiNetwork.Ssid);
                await this.appStates.DisplayAlert(message, string.Empty, Resources.Resources.Ok);
                // The connecting state is cleared only after the alert is dismissed, so the
                // commands stay disabled while it shows.
                this.IsConnecting = false;
            });
        }

        /// <summary>
        /// Navigates user back to the wifi network settings view
        /// </summary>
        private void NavigateToWifiSettings()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Clearing IsConnecting first enables the commands again before the page is left.
                this.IsConnecting = false;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    this.appStates.PopModalState();

                    if (this.appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
                    {
                        // In on-job mode the settings page is pushed back as a modal after this
                        // one is popped.
                        this.appStates.PushModalState(ApplicationStates.ModalPage.WifiSettings);
                    }
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    this.appStates.CurrentPopupPage = ApplicationStates.PopupPage.None;
                }
            });
        }

        /// <summary>
        /// Sends a connect request to OX1 
        /// </summary>
        private void ConnectToWifiAsync()
        {
            // With no session or Wi-Fi down, nothing is sent and IsConnecting stays false.
            if (this.resultService == null        || 
                this.resultService.Session == null|| 
                !this.wifiService.IsWifiUp())
            {
                return;
            }
           
            WifiConnRequest connRequest = new WifiConnRequest
            {
                Ssid    = this.SelectedWifiNetwork.Ssid,
                Auth    = this.SelectedWifiNetwork.Auth,
                NewPsk  = this.PasswordEntryText != string.Empty 
                            ? this.PasswordEntryText.Encrypt() 
                            : null,
            };

            // Disable forward and back navigation during this operation
            this.IsConnecting = this.isConnectPressed = true;
            // The iOS state handler counts this down before it reports failure.
            this.wifiService.ConnectionCheckCount     = this.wifiService.MaxConnectionCheckCount;

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Sends a connection request to OX1
                await this.wifiService.ConnectToWifiAsync(connRequest);

                // Update network information after attempting connection to OX1
                await this.wifiService.BeginWifiScanAsync();
            });

            // Android does not wait for the result here; it records the requested network and
            // leaves the page at once.
            if (Device.RuntimePlatform == Device.Android)
            {
                this.wifiService.RequestedNetwork = this.SelectedWifiNetwork;
                this.NavigateToWifiSettings();
            }
        }

        /// <summary>
        /// Sets the prompt text displayed on the view to notify user
        /// what network User is connecting to currently
        /// </summary>
        private void UpdatePromptText()
        {
            if (this.SelectedWifiNetwork != null)
            {
                string formatString = this.IsConnecting ? Resources.Resources.ConnectingOx1To : Resources.Resources.PasswordFor;
                this.PromptText = string.Format(formatString, this.SelectedWifiNetwork.Ssid);
            }
        }

        /// <summary>
        /// Method called by the page when the back arrow on the app bar is pressed.
        /// </summary>
        internal void GoBack()
        {
            this.NavigateToWifiSettings();
        }

        /// <summary>
        /// Cleanup resources by unsubscribing from events.
        /// </summary>
        public override void Dispose()
        {
            // The service outlives this view model, so the handler is detached to stop it from
            // being kept alive and getting events.
            this.wifiService.WifiStateChanged -= this.WifiService_WifiStateChanged;
            base.Dispose();
        }
    }
}
