/*
 * Shows the Wi-Fi settings screen for the view model it is given, making only the toolbar layout
 * for the current platform visible. While the page is on screen it keeps the view model subscribed
 * to Wi-Fi updates. It resizes the saved and available network lists whenever the view model
 * reports those properties changed. Back navigation is passed on to the bound view model.
 */
using System.ComponentModel;

using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WifiSettingsPage : ContentPage, IGoBackPage
    {
        /// <summary>
        /// Row height per network entry, used to turn an item count into a list height.
        /// </summary>
        private const double itemHeight = 44;

        private WifiSettingsViewModel viewModel;

        public WifiSettingsPage(WifiSettingsViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;
            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;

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
            if (viewModel != null)
            {
                viewModel.SubscribeToWifiUpdates();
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

        public void GoBack()
        {
            // Re-reads BindingContext, so a view model bound after construction is used; if it is
            // not a WifiSettingsViewModel, nothing happens.
            viewModel = BindingContext as WifiSettingsViewModel;
            if (viewModel != null)
            {
                viewModel.GoBack();
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Extra height added on Android only; for example, 3 saved networks give 3 × 44 + 11 =
            // 143 on Android and 132 elsewhere.
            double platformSpecificSizeCorrection = Device.RuntimePlatform == Device.Android ? 11 : 0;

            switch (e.PropertyName)
            {
                case nameof(viewModel.SavedNetworksList):
                    // Runs only when the property itself is reported as changed, so items added to
                    // the same collection do not resize the list.
                    listSavedNetworks.HeightRequest = viewModel.SavedNetworksList.Count * itemHeight + platformSpecificSizeCorrection;
                    break;
                case nameof(viewModel.AvailableNetworksList):
                    listAvailableNetworks.HeightRequest = viewModel.AvailableNetworksList.Count * itemHeight + platformSpecificSizeCorrection;
                    break;
            }
        }
    }
}
