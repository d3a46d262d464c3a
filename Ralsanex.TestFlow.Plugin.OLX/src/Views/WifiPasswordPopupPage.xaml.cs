/*
 * Popup page around a password entry, bound to a view model handed in by the caller. Whenever the
 * page appears and whenever the native check box is tapped, the entry is unmasked when the box is
 * checked, then refocused. Disappearing disposes the view model.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    public partial class WifiPasswordPopupPage : PopupPage
    {
        public WifiPasswordPopupPage(WifiPasswordViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            var androidCheckbox = ((NativeViewWrapper)contentViewCheckBox.Content).NativeView as ExtendedCheckBox;

            // Check if password is visible
            entryPassword.IsPassword = !androidCheckbox.Checked;

            // Set focus, so that keyboard is visible when popup appears
            entryPassword.Focus();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            var viewModel = BindingContext as WifiPasswordViewModel;
            // The null-conditional call skips disposal when the binding context is not a
            // WifiPasswordViewModel.
            viewModel?.Dispose();

            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the popup stays open.
            return true;
        }

        private void OnButtonTap(object sender, EventArgs e)
        {
            var eyeBtn = sender as ExtendedCheckBox;

            // Check if password is visible
            entryPassword.IsPassword = !eyeBtn.Checked;

            // Set focus, so that keyboard stays visible
            entryPassword.Focus();
        }
    }
}
