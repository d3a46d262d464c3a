/*
 * Page code-behind that clears its view model's busy flag when a web view navigation completes.
 */
using Ralsanex.TestFlowNG.ViewModels.Support;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DorlerexWebPage : ContentPage
    {
        public DorlerexWebPage()
        {
            InitializeComponent();
        }

        private void webviewNavigated(object sender, WebNavigatedEventArgs e)
        {
            // A null or differently typed binding context matches nothing, so the flag is left
            // unchanged.
            if (BindingContext is DorlerexWebPageViewModel viewModel)
            {
                viewModel.IsBusy = false;
            }
        }
    }
}
