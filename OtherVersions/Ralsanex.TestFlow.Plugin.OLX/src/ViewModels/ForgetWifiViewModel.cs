/*
 * Backs the confirmation popup for forgetting a saved Wi-Fi network. The constructor takes the
 * pending network from the Wi-Fi service, clears it there, and builds the title and message around
 * its SSID. Confirming forgets the network and starts a new scan when a session exists and Wi-Fi
 * is up, then closes the popup. The popup also closes if the Wi-Fi interface turns off while a
 * popup is shown.
 */
using Easy.MessageHub;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class ForgetWifiViewModel : BaseViewModel
    {
        private readonly ApplicationStates appStates;
        private readonly IWifiService wifiService;
        private readonly IOffJobResultService resultService;
        public ICommand NavigateToWifiSettingsCommand { get; }
        public ICommand ForgetSavedWifiCommand { get; }
        public string ForgetText => Resources.Resources.Forget;
        public string CancelText => Resources.Resources.Cancel;
        public WifiNetwork NetworkToForget { get => Get<WifiNetwork>(); set => Set(value); }
        public string TitleText { get => Get<string>(); set => Set(value); }
        public string MessageText { get => Get<string>(); set => Set(value); }

        public ForgetWifiViewModel(ApplicationStates appStates, IWifiService wifiService, IOffJobResultService resultService, IMessageHub messageHub) : base(messageHub)
        {
            this.appStates = appStates;
            this.wifiService = wifiService;
            this.resultService = resultService;
            NetworkToForget = wifiService.NetworkToForget;
            // Clearing the service slot makes the hand-off one-shot: after this line the pending
            // network is held only by this instance.
            wifiService.NetworkToForget = null;
            NavigateToWifiSettingsCommand = new Command(NavigateToWifiSettings);
            ForgetSavedWifiCommand = new Command(ForgetSavedWifi);
            // An SSID that is null, empty or starts with a NUL character is shown as an empty
            // string, so a network with no readable name still gives a formatted title and
            // message.
            TitleText = string.Format(Resources.Resources.ForgetSavedWifiTitle, NetworkToForget == null || string.IsNullOrEmpty(NetworkToForget.Ssid) || NetworkToForget.Ssid[0] == '\0' ? string.Empty : NetworkToForget.Ssid );
            MessageText = string.Format(Resources.Resources.ForgetSavedWifiMessage, NetworkToForget == null || string.IsNullOrEmpty(NetworkToForget.Ssid) || NetworkToForget.Ssid[0] == '\0' ? string.Empty : NetworkToForget.Ssid);
            wifiService.WifiStateChanged += WifiService_WifiStateChanged;
        }

        private void WifiService_WifiStateChanged(object sender, WlanStateEventArgs e)
        {
            // The popup is closed only when a popup page is actually set, so a Wi-Fi shutdown with
            // no popup open leaves the popup state alone.
            if (wifiService.WifiState == WlanState.WlanIfOff && appStates.CurrentPopupPage != ApplicationStates.PopupPage.None)
            {
                NavigateToWifiSettings();
            }
        }

        private async void ForgetSavedWifi()
        {
            // With no session, or with Wi-Fi down or no network, nothing is forgotten, but the
            // popup still closes below.
            if (resultService != null && resultService.Session != null)
            {
                if (wifiService.IsWifiUp() && NetworkToForget != null)
                {
                    await wifiService.ForgetSavedWifiAsync(NetworkToForget.Id);
                    // The rescan starts only after the forget call has completed.
                    await wifiService.BeginWifiScanAsync();
                }
            }
            NavigateToWifiSettings();
        }

        private void NavigateToWifiSettings()
        {
            // The popup state is set on the main thread because this runs from the Wi-Fi event and
            // after awaits, which need not be on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                appStates.CurrentPopupPage = ApplicationStates.PopupPage.None;
            });
        }
    }
}
