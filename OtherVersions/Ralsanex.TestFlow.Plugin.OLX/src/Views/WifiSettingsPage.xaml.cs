/*
 * Xamarin.Forms page for Wi-Fi settings, bound to a WifiSettingsViewModel. It picks the Android or
 * iOS toolbar when built, receives Wi-Fi updates only while on screen, and resizes the saved and
 * available network lists whenever the view model replaces either collection. Back navigation is
 * passed to the view model.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WifiSettingsPage : ContentPage, IGoBackPage
    {
        /// <summary>
        /// Each list's height is its item count times this row height.
        /// </summary>
        const double itemHeight = 44;

        WifiSettingsViewModel viewModel;

        public WifiSettingsPage(WifiSettingsViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;

            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Android shows its own toolbar; every other platform shows the iOS one.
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
        }

        protected override void OnAppearing()
        {
            // OnDisappearing undoes this subscription, so updates arrive only while the page is
            // shown.
            if (viewModel != null)
                viewModel.SubscribeToWifiUpdates();

            base.OnAppearing();
        }


        protected override void OnDisappearing()
        {
            if (viewModel != null)
                viewModel.UnsubscribeFromWifiUpdates();

            base.OnDisappearing();
        }


        public void GoBack()
        {
            // The field is re-read from BindingContext, so a different view model set later still
            // gets the call.
            viewModel = BindingContext as WifiSettingsViewModel;

            if (viewModel != null)
                viewModel.GoBack();
        }


        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Example: 3 saved networks give 3*44+11=143 on Android and 132 elsewhere.
            double deviceOffset = Device.RuntimePlatform == Device.Android ? 11 : 0;

            switch (e.PropertyName)
            {
                // Count is read when the notification arrives, so the new list must already be
                // assigned.
                case nameof(viewModel.SavedNetworksList): { listSavedNetworks.HeightRequest = (viewModel.SavedNetworksList.Count * itemHeight) + deviceOffset; break; }
                case nameof(viewModel.AvailableNetworksList): { listAvailableNetworks.HeightRequest = (viewModel.AvailableNetworksList.Count * itemHeight) + deviceOffset; break; }
            }
        }
    }
}
