/*
 * Modal page that starts report generation each time it appears and closes itself once the bound
 * view model reports the report as finished, opening the resulting PDF first if a link exists.
 * Whenever the binding context changes, the page drops its PropertyChanged handler from the
 * previous view model and attaches it to the new one.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Ralsanex.TestFlowNG.ViewModels.Reports;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using System.ComponentModel;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Jobs
{
    public class JobReportPage : ModalPageBase
    {
        private const string FileExtension = ".pdf";

        ReportGenerationViewModel viewModel;

        private IFileService fileService;

        public JobReportPage(IFileService fileService) 
            : base(new ReportGenerationView(), "JobReport", false, CustomNavigationPage.DefaultBarColor, Color.White)
        {
            this.fileService = fileService;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel?.GenerateReport();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Detaching first stops a replaced view model from still popping the page or opening
            // files.
            if (viewModel != null)
                viewModel.PropertyChanged -= ReportGenerationViewModel_PropertyChanged;

            viewModel = BindingContext as ReportGenerationViewModel;

            if (viewModel != null)
                viewModel.PropertyChanged += ReportGenerationViewModel_PropertyChanged;
        }
        private void ReportGenerationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This check runs when the finished state changes. The file opens only when a link exists,
            // but the page is popped once the report is finished, even without a link.
            if (viewModel != null && e.PropertyName == nameof(ReportGenerationViewModel.IsReportFinished) && viewModel.IsReportFinished)
            {
                // Only the file opening goes through RunOnUiThread; PopPage is called directly
                // afterwards, outside that callback.
                TaskRunner.Current.RunOnUiThread(() =>
                {
                    if (!string.IsNullOrEmpty(viewModel.ReportLink))
                    {
                        // The file name is the report title plus .pdf, so a title of Weekly gives
                        // Weekly.pdf.
                        fileService.OpenReportFile(viewModel.ReportLink, $"{viewModel.TitleReportName}{FileExtension}");
                    }
                });
                viewModel.PopPage();
            }
        }
    }
}
