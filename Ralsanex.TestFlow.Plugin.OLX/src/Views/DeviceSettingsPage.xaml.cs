/*
 * Shows the device settings screen, choosing a platform-specific toolbar and binding to the
 * supplied view model. While visible, the page keeps that view model subscribed to Wi-Fi updates
 * and refreshes the connected network name.
 */
using System;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceSettingsPage : ContentPage
    {
        private DeviceSettingsViewModel viewModel;

        public DeviceSettingsPage(DeviceSettingsViewModel viewModel)
        {
            InitializeComponent();

            // Only the exact string "Android" selects the Android toolbar; every other platform
            // gets the iOS layout.
            if (Device.RuntimePlatform == "Android")
            {
                toolbarLayoutForAndroid.IsVisible = true;
                toolbarLayoutForiOS.IsVisible = false;
            }
            else
            {
                toolbarLayoutForAndroid.IsVisible = false;
                toolbarLayoutForiOS.IsVisible = true;
            }

            // Kept in a field so the appearing and disappearing handlers can reach it.
            BindingContext = this.viewModel = viewModel;
        }

        protected override async void OnAppearing()
        {
            if (viewModel != null)
            {
                viewModel.SubscribeToWifiUpdates();

                // base.OnAppearing runs only after this refresh finishes.
                await viewModel.UpdateConnectedWifiName();
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (viewModel != null)
            {
                viewModel.UnsubscribeFromWifiUpdates();
            }

            base.OnDisappearing();
        }
    }
}
