/*
 * Shows a popup where a password is typed into an entry bound to the given view model, with a
 * checkbox that switches masking on or off; the view model is disposed when the popup disappears.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    public sealed partial class WifiPasswordPopupPage : PopupPage
    {
        public WifiPasswordPopupPage(WifiPasswordViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            // Match masking to the checkbox's current state before focusing, so the entry agrees
            // with the box when the popup opens.
            EntryPassword.IsPassword = !CheckBox.IsChecked;
            EntryPassword.Focus();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (BindingContext is WifiPasswordViewModel viewModel)
            {
                // The popup ends the view model's lifetime whenever it disappears.
                viewModel.Dispose();
            }
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Disable back button
            return true;
        }

        /// <summary>
        /// Despite its name, this handles CheckedChanged: checked shows the text, unchecked masks
        /// it, and focus returns to the entry either way.
        /// </summary>
        private void OnButtonTap(object sender, CheckedChangedEventArgs e)
        {
            if (sender is CheckBox checkbox)
            {
                EntryPassword.IsPassword = !checkbox.IsChecked;
            }
            EntryPassword.Focus();
        }
    }
}
