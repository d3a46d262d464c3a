/*
 * Shows a report-generation screen whose view model produces a PDF report and whose code-behind
 * opens the result. Appearing starts generation and keeps the display awake; disappearing disposes
 * the view model and lets the display sleep. When the view model reports a new ReportLink, the
 * page opens it as a local or remote file, then closes the operation.
 */
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportGenerationPage : ContentPage
    {
        private const string FILE_EXTENSION = ".pdf";

        private readonly ReportGenerationViewModel viewModel;
        private readonly IFileService fileService;

        public ReportGenerationPage(
            ReportGenerationViewModel viewModel,
            IFileService fileService)
        {
            InitializeComponent();
            this.fileService = fileService;

            // The same instance serves as field and binding context, so XAML bindings and
            // code-behind see one state.
            BindingContext = this.viewModel = viewModel;

            // Subscribed here, before OnAppearing starts generation, so a ReportLink change is not
            // missed.
            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Android shows its own toolbar layout; every other platform shows the iOS layout.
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

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ReportGenerationViewModel.ReportLink))
            {
                // State is re-read on the UI thread when the action runs, not when the event
                // fired.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // An empty link or a cancelled report opens nothing and leaves the operation
                    // open.
                    if (viewModel != null
                        && !string.IsNullOrEmpty(viewModel.ReportLink)
                        && !viewModel.IsReportCancelled)
                    {
                        if (viewModel.IsLocalReportingEnabled)
                        {
                            // A ReportName of "Audit" yields the file name "Audit.pdf".
                            fileService.OpenLocalReportFile(viewModel.ReportLink, $"{viewModel.CurrentMeasure.ReportName}{FILE_EXTENSION}");
                        }
                        else
                        {
                            fileService.OpenReportFile(viewModel.ReportLink, $"{viewModel.CurrentMeasure.ReportName}{FILE_EXTENSION}");
                        }

                        // Reached only after a file-open call.
                        viewModel.CloseOperation();
                    }
                });
            }
        }

        protected override void OnAppearing()
        {
            if (viewModel != null)
            {
                viewModel.GeneratePdfReport();
            }

            Xamarin.Essentials.DeviceDisplay.KeepScreenOn = true;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (viewModel != null)
            {
                // Disposed on every disappearance; the screen-awake flag below is reset alongside.
                viewModel.Dispose();
            }

            Xamarin.Essentials.DeviceDisplay.KeepScreenOn = false;
            base.OnDisappearing();
        }
    }
}
