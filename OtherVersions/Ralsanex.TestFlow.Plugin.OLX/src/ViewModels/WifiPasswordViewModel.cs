/*
 * Backs the page where the user enters a password for a Wi-Fi network picked earlier and starts
 * the connection. The constructor takes that network from the Wi-Fi service and clears it there,
 * and both commands are disabled while IsConnecting is true. Connect sends the request and arms a
 * countdown. On iOS, later Wi-Fi state events then either find the target SSID and navigate back,
 * or report a failure once the countdown reaches zero. On Android the page navigates away right
 * after queuing the request, and again whenever the Wi-Fi state becomes WifiNone.
 */
using System;
using Easy.MessageHub;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Device;
using Ralsanex.Olx.Core.Encoding;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Messages.Event;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class WifiPasswordViewModel : BaseViewModel
    {
        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService resultService;
        private readonly IWifiService wifiService;

        /// <summary>
        /// Marks that Connect was pressed and a result is pending; iOS state events do nothing
        /// while it is false, and it is cleared after the first success or the failure alert.
        /// </summary>
        private bool isConnectPressed = false;

        public WifiPasswordViewModel(ApplicationStates appStates, IOffJobResultService resultService,
            IWifiService wifiService, IMessageHub hub) : base(hub)
        {
            this.appStates = appStates;
            this.wifiService = wifiService;
            this.resultService = resultService;

            // The selection is consumed: the service forgets it and its check counter restarts at
            // zero.
            SelectedWifiNetwork = wifiService.SelectedWifiNetwork;
            wifiService.SelectedWifiNetwork = null;
            wifiService.ConnectionCheckCount = 0;

            // Both commands must exist before IsConnecting is first set below, because its setter
            // calls ChangeCanExecute on them.
            NavigateToWifiSettingsCommand = new Command(NavigateToWifiSettings,
                () => !IsConnecting);
            ConnectToWifiCommand = new Command(ConnectToWifiAsync,
                () => !IsConnecting);

            PasswordEntryText = string.Empty;
            IsConnecting = false;
            UpdatePromptText();

            wifiService.WifiStateChanged += WifiService_WifiStateChanged;
        }

        public Command NavigateToWifiSettingsCommand { get; }
        public Command ConnectToWifiCommand { get; }

        /// <summary>
        /// Each change refreshes the prompt between the connecting and password texts and
        /// re-queries both commands, so they turn off while a connection is in progress.
        /// </summary>
        public bool IsConnecting
        {
            set
            {
                Set(value);

                UpdatePromptText();

                NavigateToWifiSettingsCommand.ChangeCanExecute();
                ConnectToWifiCommand.ChangeCanExecute();
            }

            get => Get<bool>();
        }

        public string TitleCancel => Resources.Resources.Cancel;
        public string TitleConnect => Resources.Resources.Connect;
        public string PasswordPageTitle => Resources.Resources.PasswordPageTitle;
        public string ShowPassword => Resources.Resources.ShowPassword;
        public string PasswordEntryText { set => Set(value); get => Get<string>(); }
        /// <summary>
        /// Setting the network also refreshes PromptText, which UpdatePromptText skips while the
        /// network is null.
        /// </summary>
        public WifiNetwork SelectedWifiNetwork { set { Set(value); UpdatePromptText(); } get => Get<WifiNetwork>(); }
        public string PromptText { set => Set(value); get => Get<string>(); }

        #region Event Handlers

        /// <summary>
        /// Some platforms (iOS) don't have a way to detect connection complete upon user exiting
        /// the AppSettings page, so poll the current wifi state to determine if user has either
        /// connected to target SSID or not.
        /// </summary>
        private async void WifiService_WifiStateChanged(object sender, WlanStateEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (wifiService.WifiState.HasFlag(WlanState.WifiConnectionComplete))
                {
                    var connectedNetwork = await wifiService.GetConnectedNetworkAsync();

                    if (isConnectPressed)
                    {
                        // A non-empty connected network whose SSID equals the chosen one counts as
                        // success.
                        if (connectedNetwork.CompareTo(WifiNetwork.Empty) != 0 && connectedNetwork.Ssid == SelectedWifiNetwork.Ssid)
                        {
                            isConnectPressed = false;  // only navigate once after we connect
                            NavigateToWifiSettings();
                        }
                        else if (wifiService.ConnectionCheckCount == 0)
                        {
                            // The countdown is used up, so the failure alert is shown and further
                            // events are ignored until Connect is pressed again.
                            isConnectPressed = false;
                            FlagErrorMessage();
                        }
                        else
                        {
                            // Each non-matching completion event uses one check; with
                            // MaxConnectionCheckCount of 3, three events count down to 0 and the
                            // fourth shows the error.
                            wifiService.ConnectionCheckCount--;
                        }
                    }
                }
            }
            else if (wifiService.WifiState == WlanState.WifiNone && Device.RuntimePlatform == Device.Android)
            {
                // On Android, losing Wi-Fi closes the page whether or not Connect was pressed.
                NavigateToWifiSettings();
            }
        }

        /// <summary>
        /// Shows the failure alert on the main thread; IsConnecting is only cleared after the alert
        /// is dismissed, so both commands stay disabled until then.
        /// </summary>
        private void FlagErrorMessage()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var placeHolderText = string.Format(Resources.Resources.UnableToJoinNetwork,
                    string.IsNullOrEmpty(SelectedWifiNetwork.Ssid) || SelectedWifiNetwork.Ssid[0] == 0x00 ?
                        string.Empty : SelectedWifiNetwork.Ssid);
                await appStates.DisplayAlert(placeHolderText, string.Empty, Resources.Resources.Ok);

                IsConnecting = false;
            });
        }

        /// <summary>
        /// Shared by success, the Android paths and GoBack; runs on the main thread and re-enables
        /// the commands first. On iOS it pops this modal page and, in on-job mode, pushes the Wi-Fi
        /// settings page again; on Android it closes the popup.
        /// </summary>
        private void NavigateToWifiSettings()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsConnecting = false;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    appStates.PopModalState(); // Pop Wifi password page off and go back to wifi
                    if (appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
                    {
                        appStates.PushModalState(ApplicationStates.ModalPage.WifiSettings);
                    }
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    appStates.CurrentPopupPage = ApplicationStates.PopupPage.None;
                }
            });
        }

        /// <summary>
        /// Returns without any feedback when there is no result service, no session, or Wi-Fi is
        /// not up. An empty password sends a null NewPsk; otherwise the encrypted text is sent.
        /// </summary>
        private void ConnectToWifiAsync()
        {
            if ((resultService == null) || (resultService.Session == null) || !wifiService.IsWifiUp())
            {
                return;
            }

            var connRequest = new WifiConnRequest
            {
                Ssid = SelectedWifiNetwork.Ssid,
                Auth = SelectedWifiNetwork.Auth,
                NewPsk = PasswordEntryText != string.Empty ?
                    PasswordEntryText.Encrypt() : null
            };

            // Arms the iOS countdown before the request is queued, so later completion events are
            // compared against the selected SSID.
            IsConnecting = isConnectPressed = true;
            wifiService.ConnectionCheckCount = wifiService.MaxConnectionCheckCount;

            // The connect and the following scan run later on the main thread, so this method
            // returns before the connection is attempted.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await wifiService.ConnectToWifiAsync(connRequest);
                await wifiService.BeginWifiScanAsync();
            });

            // Android does not wait for state events: it records the requested network on the
            // service and leaves the page at once.
            if (Device.RuntimePlatform == Device.Android)
            {
                wifiService.RequestedNetwork = SelectedWifiNetwork;
                NavigateToWifiSettings();
            }
        }

        /// <summary>
        /// Picks the connecting or password prompt by IsConnecting and fills in the SSID, using an
        /// empty string when the SSID is empty or starts with a NUL character.
        /// </summary>
        private void UpdatePromptText()
        {
            if (SelectedWifiNetwork != null)
            {
                var passwordEntryPrompt = IsConnecting ? Resources.Resources.ConnectingOx1To : Resources.Resources.PasswordFor;

                PromptText = string.Format(passwordEntryPrompt,
                    string.IsNullOrEmpty(SelectedWifiNetwork.Ssid) || SelectedWifiNetwork.Ssid[0] == 0x00 ?
                        string.Empty : SelectedWifiNetwork.Ssid);
            }
        }
        #endregion

        #region Public Methods        
        /// <summary>
        /// Takes the same path as a successful connect, including clearing IsConnecting.
        /// </summary>
        internal void GoBack() { NavigateToWifiSettings(); }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Removes the handler added in the constructor, so state events no longer reach this view
        /// model once it is disposed.
        /// </summary>
        public override void Dispose()
        {
            wifiService.WifiStateChanged -= WifiService_WifiStateChanged;
            base.Dispose();
        }

        #endregion
    }
}
