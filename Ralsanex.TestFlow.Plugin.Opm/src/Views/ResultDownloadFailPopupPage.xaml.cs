/*
 * Popup page that shows a download-failure message read from the measurement view model, and stays
 * open when its background is tapped.
 */
using IocFramework;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultDownloadFailPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private readonly MeasurementPageViewModel viewModel;

        public ResultDownloadFailPopupPage()
        {
            InitializeComponent();
            viewModel = Factory.IocInstance.Get<MeasurementPageViewModel>();
            BindingContext = viewModel;
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false stops the popup closing on a background tap.
            return false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Read on each appearance, so the message reflects the view model's current value.
            LabelMessage.Text = viewModel.UnableToDownloadMessage;
        }
    }
}
