/*
 * Code-behind for a login content view that keeps its binding context as a login view model and
 * turns entry completion and a tap into view model actions.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralsanex.TestFlowNG.ViewModels.Login;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentView
    {
        LoginPageViewModel _viewModel = null;

        public LoginView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The as cast gives null when the binding context is any other type, so the handlers
            // that use the view model then return without acting.
            _viewModel = BindingContext as LoginPageViewModel;
        }

        private void Password_OnCompleted(object sender, System.EventArgs e)
        {
            if (_viewModel == null)
                return;

            // Finishing the password entry runs the login command with a null parameter.
            _viewModel.OnLoginClicked.Execute(null);
        }

        private void EmailId_OnCompleted(object sender, System.EventArgs e)
        {
            Password.Focus();
        }

        private void ForgotPasswordGestureRecognizer_OnTapped(object sender, System.EventArgs e)
        {
            if (_viewModel == null)
                return;

            _viewModel.DisplayForgotPassword = true;
        }
    }
}
