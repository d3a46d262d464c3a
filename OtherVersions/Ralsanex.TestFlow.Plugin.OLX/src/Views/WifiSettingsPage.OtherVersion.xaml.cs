/*
 * Code-behind for a Xamarin.Forms Wi-Fi settings page that binds to a WifiSettingsViewModel built
 * around the shared device. The view model is updated each time the page appears and refreshed
 * before the page is popped on back. Taps on the saved-networks and available-networks lists are
 * routed to connect, disconnect or popup calls on that view model.
 */
using System;
using Ralsanex.TestFlow.DeviceApi.Models;
using Ralsanex.TestFlow.Plugin.OLX.Models.Wifi;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Wifi;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WifiSettingsPage : ContentPage, IGoBackPage
    {
        public WifiSettingsPage()
        {
            InitializeComponent();
            // OlxViewModel.Instance.Device is read here, so it must be available before this page
            // is constructed.
            BindingContext = new WifiSettingsViewModel(OlxViewModel.Instance.Device);
        }

        /// <summary>
        /// Update runs on every appearance, including returning to this page from another one.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((WifiSettingsViewModel)BindingContext).Update();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the explicit PopAsync is the only
        /// navigation and Refresh runs before it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            UserDialogs.Instance.ShowLoading();
            ((WifiSettingsViewModel)BindingContext).Refresh();
            Navigation.PopAsync();
            UserDialogs.Instance.HideLoading();
            return true;
        }

        private void ListSavedNetworks_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again with null; this check
            // makes that second call do nothing.
            if (e.SelectedItem != null)
            {
                var listView = (ListView)sender;
                var wifi = (Wifi)e.SelectedItem;
                // CreateContent builds a new cell from the template rather than returning the row
                // on screen; that new cell is passed to the view model.
                var cell = (ListViewCellBase)listView.ItemTemplate.CreateContent();
                // The connection state is matched as text, ignoring case. An out-of-range network
                // opens the popup; any other state connects.
                if (wifi.ConnectionState.Equals("Connected", StringComparison.OrdinalIgnoreCase))
                    ((WifiSettingsViewModel)BindingContext).DisconnectWifi(cell);
                else if (wifi.ConnectionState.Equals("Not in Range", StringComparison.OrdinalIgnoreCase))
                    ((WifiSettingsViewModel)BindingContext).ShowPopup(cell, wifi, MS.NotConnected);
                else
                    ((WifiSettingsViewModel)BindingContext).ConnectWifi(cell);
                // Clearing the selection lets the same network be tapped again.
                listView.SelectedItem = null;
            }
        }

        private void ListAvailableNetworks_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var listView = (ListView)sender;
                var wifi = (Wifi)e.SelectedItem;
                var cell = (ListViewCellBase)listView.ItemTemplate.CreateContent();
                // Networks the view model already knows are connected directly; any other network
                // opens the popup instead.
                if (((WifiSettingsViewModel)BindingContext).IsKnownWifi(wifi))
                    ((WifiSettingsViewModel)BindingContext).ConnectWifi(cell);
                else
                    ((WifiSettingsViewModel)BindingContext).ShowPopup(cell, wifi, MS.NotConnected);
                listView.SelectedItem = null;
            }
        }
    }
}
