/*
 * Shows a page bound to the given WifiPasswordViewModel, sends back navigation to that view model
 * and disposes it when the page disappears.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WifiPasswordPage : ContentPage, IGoBackPage
    {
        public WifiPasswordPage(WifiPasswordViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
        }

        /// <summary>
        /// Does nothing if the binding context is null or not a WifiPasswordViewModel.
        /// </summary>
        public void GoBack()
        {
            (BindingContext as WifiPasswordViewModel)?.GoBack();
        }

        /// <summary>
        /// The view model is disposed before the base handler runs.
        /// </summary>
        protected override void OnDisappearing()
        {
            (BindingContext as WifiPasswordViewModel)?.Dispose();

            base.OnDisappearing();
        }
    }
}
