/*
 * Runs report generation for whatever ReportGenerationViewModel becomes the binding context,
 * starting GenerateReport off the UI thread and watching its property changes. Once
 * IsReportFinished is true, the view opens the report through the injected IFileService on the UI
 * thread and pops the page.
 */
using System.ComponentModel;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Ralsanex.TestFlowNG.ViewModels.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportGenerationView : ContentView
    {
        private ReportGenerationViewModel viewModel;
        private readonly IFileService fileService;

        public ReportGenerationView(IFileService fileService)
        {
            this.fileService = fileService;
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Unhook the previous view model first, so a replaced binding context no longer drives
            // this view.
            if (viewModel != null)
            {
                viewModel.PropertyChanged -= ReportGenerationViewModel_PropertyChanged;
            }

            viewModel = BindingContext as ReportGenerationViewModel;
            // Runs on every binding context change; if the context is not a
            // ReportGenerationViewModel, the null-conditional call does nothing.
            Ralsanex.Mvvm.TaskRunner.Current.RunNotOnUiThread(() => viewModel?.GenerateReport());
                
            if (viewModel != null)
            {
                viewModel.PropertyChanged += ReportGenerationViewModel_PropertyChanged;
            }
        }

        private void ReportGenerationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change is enough once IsReportFinished is true; the handler then
            // detaches so this runs only once. PopPage runs right away, without waiting for the
            // file to open on the UI thread.
            if (viewModel != null && viewModel.IsReportFinished)
            {
                viewModel.PropertyChanged -= ReportGenerationViewModel_PropertyChanged;
                Ralsanex.Mvvm.TaskRunner.Current.RunOnUiThread(() =>
                {
                    // With a null or empty link no file is opened, but the page is still popped.
                    if (!string.IsNullOrEmpty(viewModel.ReportLink))
                    {
                        fileService.OpenReportFile(viewModel.ReportLink, viewModel.ReportFileName);
                    }
                });
                viewModel.PopPage();
            }
        }
    }
}
