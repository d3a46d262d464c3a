/*
 * Backs the confirmation popup for forgetting a saved Wi-Fi network. The constructor takes the
 * target network from the Wi-Fi service's NetworkToForget, clears that field so the hand-off is
 * used once, and builds the title and message from the network's SSID. The forget command removes
 * the saved network and rescans only when a device session exists and Wi-Fi is up. The popup is
 * closed by setting CurrentPopupPage to None on the main thread, both after the forget attempt and
 * when Wi-Fi goes down while a popup is shown.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Easy.MessageHub;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Views;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;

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

        public WifiNetwork NetworkToForget
        {
            get => Get<WifiNetwork>();
            set => Set(value);
        }

        public string TitleText
        {
            get => Get<string>();
            set => Set(value);
        }

        public string MessageText
        {
            get => Get<string>();
            set => Set(value);
        }

        public ForgetWifiViewModel(ApplicationStates appStates, IWifiService wifiService, IOffJobResultService resultService, IMessageHub messageHub)
            : base(messageHub)
        {
            this.appStates = appStates;
            this.wifiService = wifiService;
            this.resultService = resultService;
            NetworkToForget = wifiService.NetworkToForget;
            // Clearing the shared field right after reading it means a later popup cannot pick up
            // this network unless the service is given one again.
            wifiService.NetworkToForget = null;

            NavigateToWifiSettingsCommand = new Command(NavigateToWifiSettings);
            ForgetSavedWifiCommand = new Command(ForgetSavedWifi);
            // Both texts insert the SSID into resource format strings, so the network must be set
            // before this view model is created.
            TitleText = string.Format(Resources.Resources.ForgetSavedWifiTitle, NetworkToForget.Ssid);
            MessageText = string.Format(Resources.Resources.ForgetSavedWifiMessage, NetworkToForget.Ssid);

            wifiService.WifiStateChanged += WifiService_WifiStateChanged;
        }

        private void WifiService_WifiStateChanged(object sender, WlanStateEventArgs e)
        {
            // Wi-Fi going down while a popup is displayed closes it, because forgetting a network
            // requires Wi-Fi to be up.
            if (wifiService.WifiState == WlanState.Down && appStates.CurrentPopupPage != ApplicationStates.PopupPage.None)
            {
                NavigateToWifiSettings();
            }
        }

        private async void ForgetSavedWifi()
        {
            // If there is no session or Wi-Fi is not up, nothing is forgotten, but the popup still
            // closes.
            if (resultService != null && resultService.Session != null && wifiService.IsWifiUp())
            {
                await wifiService.ForgetSavedWifiAsync(NetworkToForget.Id);
                // Rescanning after forgetting the network lets the Wi-Fi settings list reflect the
                // removal.
                await wifiService.BeginWifiScanAsync();
            }
            NavigateToWifiSettings();
        }

        private void NavigateToWifiSettings()
        {
            // The popup state change is posted to the main thread, so closing works the same
            // whether it comes from the command or from the Wi-Fi state event.
            Device.BeginInvokeOnMainThread(()=>
            {
                appStates.CurrentPopupPage = ApplicationStates.PopupPage.None;
            }); 
        }
    }
}
