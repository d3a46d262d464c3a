/*
 * Shows a Xamarin.Forms page that requests a PDF report from its view model when it appears, then
 * opens the file once the view model publishes a report link. The constructor binds the view
 * model, subscribes to its property changes and shows the toolbar layout for the current platform.
 * When ReportLink changes, the handler moves to the main thread and calls one of two file-service
 * methods, chosen by IsLocalReportEnabled. It then calls CancelOperation. Leaving the page
 * disposes the view model.
 */
using System;
using System.ComponentModel;
using Ralsanex.Kernos.Optical;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportGenerationPage : ContentPage
    {
        /// <summary>
        /// Appended to the measurement's test name to form the file name, so "Fiber1" becomes
        /// "Fiber1.pdf".
        /// </summary>
        private const string FILE_EXTENSION = ".pdf";
        private readonly ReportGenerationViewModel viewModel;
        private readonly IFileService fileService;

        public ReportGenerationPage(ReportGenerationViewModel viewModel, IFileService fileService)
        {
            InitializeComponent();

            this.fileService = fileService;

            BindingContext = this.viewModel = viewModel;
            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;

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

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(viewModel.ReportLink))
            {
                // The file-service calls run on the main thread, whatever thread raised the
                // change.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Skips empty links and cancelled reports, so no file opens in either case.
                    if (viewModel != null && !String.IsNullOrEmpty(viewModel.ReportLink) && !viewModel.IsReportCancelled)
                    {
                        if (viewModel.IsLocalReportEnabled)
                        {
                            fileService.OpenLocalReportFile(viewModel.ReportLink, 
                                                             ((Measure)viewModel.CurrentMeasure.OlmMeasurement).TestMetadata.Name + FILE_EXTENSION);
                        }
                        else
                        {
                            fileService.OpenReportFile(viewModel.ReportLink, 
                                                        ((Measure)viewModel.CurrentMeasure.OlmMeasurement).TestMetadata.Name + FILE_EXTENSION);
                            
                        }

                        // Runs only after a file-service call was made.
                        viewModel.CancelOperation();
                    }
                });
            }
        }

        protected override void OnAppearing()
        {
            if (viewModel != null)
            {
                // Generation starts here, and its result arrives later through
                // ViewModel_PropertyChanged.
                viewModel.GeneratePdfReport();
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (viewModel != null)
            {
                viewModel.Dispose();
            }

            base.OnDisappearing();
        }
    }
}
