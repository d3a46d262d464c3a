/*
 * Shows a page whose code-behind clears the view model's busy flag once a web view finishes
 * navigating, letting any busy indicator bound to it stop.
 */
using Ralsanex.TestFlowNG.ViewModels.Support;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    /// <summary>
    /// Page showing the privacy policy in a web view
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPage : ContentPage
    {
        public PrivacyPage()
        {
            InitializeComponent();
        }

        private void webviewNavigated(object sender, WebNavigatedEventArgs e)
        {
            // Other binding contexts, including null, are ignored and nothing changes.
            if (this.BindingContext is PrivacyViewModel viewModel)
            {
                viewModel.IsBusy = false;
            }
        }
    }
}
