/*
 * Hosts the login view in a modal page and reacts to its view model. When the multiple-accounts
 * flag changes, a page showing MultipleAccountView is pushed or popped. When the forgot-password
 * flag is raised, a forgot-password modal is requested from the shared ApplicationStates. The page
 * re-subscribes to PropertyChanged whenever the binding context changes, resets the view model
 * each time it appears, and runs navigation through TaskRunner.Current.RunOnUiThread.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Ralsanex.TestFlowNGMobile.App.Effects;
using Ralsanex.TestFlowNGMobile.App.Services;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Login;
using NavigationPage = Xamarin.Forms.NavigationPage; // Xamarin.Forms.NavigationPage

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    public class LoginPage : ModalPageBase
    {
        private readonly ViewFactory _viewFactory;
        private LoginPageViewModel _viewModel;
        /// <summary>
        /// Non-null only while this page has pushed the multiple-accounts page, so it guards
        /// against a double push or a pop with nothing pushed.
        /// </summary>
        private MyPrivateModalPage _multipleAccountPage;
        private readonly ApplicationStates appStates;

        public LoginPage(ViewFactory viewFactory, ApplicationStates appStates)
            : base(viewFactory.Get<LoginView>())
        {
            _viewFactory = viewFactory;
            this.appStates = appStates;
            On<iOS>().SetUseSafeArea(true);
            Effects.Add(new SafeAreaPaddingEffect(this));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Null until a LoginPageViewModel is bound, so nothing is reset before that.
            _viewModel?.Reset();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Unhooks the old view model so a replaced context stops driving this page; a context
            // of another type leaves _viewModel null and unsubscribed.
            if (_viewModel != null)
                _viewModel.PropertyChanged -= ViewModelOnChanged;

            _viewModel = BindingContext as LoginPageViewModel;
            if (_viewModel != null)
                _viewModel.PropertyChanged += ViewModelOnChanged;
        }

        private void ViewModelOnChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == LoginPageViewModel.PropertyDisplayMultipleAccounts)
                TaskRunner.Current.RunOnUiThread(async () => { await ManageMultipleAccountsView(); });

            /**** Forget password ****/
            if (e.PropertyName == LoginPageViewModel.PropertyDisplayForgotPassword)
                TaskRunner.Current.RunOnUiThread(async () => { await ManageForgotPasswordView(); });
        }

        private async Task ManageMultipleAccountsView()
        {
            if (_viewModel == null)
                return;

            if (_viewModel.DisplayMultipleAccounts)
            {
                if (_multipleAccountPage != null)
                    return;

                var view = _viewFactory.Get<MultipleAccountView>();
                // Shares this page's binding context, so the account view binds to the same view
                // model.
                view.BindingContext = BindingContext;
                _multipleAccountPage = new MyPrivateModalPage(view);
                NavigationPage.SetHasNavigationBar(_multipleAccountPage, false);
                _multipleAccountPage.On<iOS>().SetUseSafeArea(true);
                _multipleAccountPage.Effects.Add(new SafeAreaPaddingEffect(_multipleAccountPage));
                await PushAsync(_multipleAccountPage, Navigator.UseAnimation);
            }
            else
            {
                if (_multipleAccountPage == null)
                    return;

                await PopAsync(Navigator.UseAnimation);
                // Cleared after the pop so a later true value pushes a fresh page.
                _multipleAccountPage = null;
            }
        }

        private async Task ManageForgotPasswordView()
        {
            if (_viewModel == null)
                return;

            // Only a true value acts; a false value closes nothing here.
            if (_viewModel.DisplayForgotPassword)
            {
                appStates.PushModalPage(ApplicationStates.ModalPage.ForgotPassword);
            }

        }
    }
}
