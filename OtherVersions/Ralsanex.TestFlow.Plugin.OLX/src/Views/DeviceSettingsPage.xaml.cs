/*
 * Xamarin.Forms page that shows the platform's toolbar layout, binds to the device settings view
 * model, and subscribes to its Wi-Fi updates and refreshes the connected network name while shown.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceSettingsPage : ContentPage
    {
        DeviceSettingsViewModel viewModel;

        public DeviceSettingsPage(DeviceSettingsViewModel viewModel)
        {
            InitializeComponent();

            // Only Android gets the Android toolbar; every other platform gets the iOS layout.
            if (Device.RuntimePlatform == Device.Android)
            {
                toolbarLayoutForAndroid.IsVisible = true;
                toolbarLayoutForiOS.IsVisible = false;
            }
            else
            {
                toolbarLayoutForAndroid.IsVisible = false;
                toolbarLayoutForiOS.IsVisible = true;
            }

            // Also kept in the field so the lifecycle handlers can reach it; a null view model
            // skips them.
            BindingContext = this.viewModel = viewModel;
        }

        protected async override void OnAppearing()
        {
            if (viewModel != null)
            {
                viewModel.SubscribeToWifiUpdates();
                // The base call runs only after this awaited update finishes.
                await viewModel.UpdateConnectedWifiName();
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Matches the subscribe in OnAppearing so updates stop while the page is hidden.
            if (viewModel != null)
                viewModel.UnsubscribeFromWifiUpdates();

            base.OnDisappearing();
        }
    }
}
