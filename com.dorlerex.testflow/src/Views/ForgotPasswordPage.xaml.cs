/*
 * Hosts the password-recovery view; when its web view finishes navigating, it clears IsBusy on a
 * ForgotPasswordViewModel binding context and ignores any other context.
 */
using Ralsanex.TestFlowNG.ViewModels.Login;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    public partial class ForgotPasswordPage : ContentView
    {
        public ForgotPasswordPage()
        {
            InitializeComponent();
        }

        void webviewNavigated(object sender, WebNavigatedEventArgs e)
        {
            ForgotPasswordViewModel viewModel = this.BindingContext as ForgotPasswordViewModel;
            if (viewModel != null)
            {
                viewModel.IsBusy = false;
            }
        }
    }
}
