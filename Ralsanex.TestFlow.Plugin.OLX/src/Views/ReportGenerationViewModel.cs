/*
 * Drives the report-generation modal. It captures the current off-job result at construction,
 * starts PDF generation through IReportService with a fresh cancellation token, and then waits for
 * the service's success or failure message on the message hub. Either message closes the modal
 * through ApplicationStates and releases the token source. The cancel command only signals the
 * token, so the modal stays open until one of those messages arrives.
 */
using Easy.MessageHub;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using System;
using System.Windows.Input;
using System.Threading;

using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    /// <summary>
    /// The ViewModel for Report Generation Page
    /// </summary>
    public class ReportGenerationViewModel : BaseViewModel
    {

        #region Fields

        private readonly ApplicationStates appStates;
        private readonly IReportService reportService;

        /// <summary>
        /// Set by GeneratePdfReport and cleared by either result handler; while it is null,
        /// cancelling does nothing.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        #endregion


        #region Properties
        
        /// <summary>
        /// Get cancel command
        /// </summary>
        public ICommand CancelReportCommand { get; }

        /// <summary>
        /// Get Cancel title
        /// </summary>
        public string TitleCancel
        {
            get { return Resources.Resources.Cancel; }
        }

        /// <summary>
        /// Get title
        /// </summary>
        public string TitleReportName
        {
            get { return Get<string>(); }
            // Filled from the test record name only when generation actually starts.
            private set { Set(value); }
        }

        /// <summary>
        /// Stores the PDF report link
        /// </summary>
        public string ReportLink
        {
            get { return Get<string>(); }
            private set { Set(value); }
        }

        /// <summary>
        /// Stores the current measure
        /// </summary>
        public MeasureCore CurrentMeasure
        {
            get { return Get<MeasureCore>(); }
            private set { Set(value); }
        }

        #endregion


        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ReportGenerationViewModel(ApplicationStates appStates, IReportService reportService, IMessageHub messageHub, IOffJobResultService resultService) : base(messageHub)
        {
            this.appStates = appStates;
            this.reportService = reportService;

            CancelReportCommand = new Command(CancelReportGeneration);
            this.Subscribe<OnPdfReportGenerated>(HandlePdfReportGeneratedAsync);
            this.Subscribe<OnPdfReportFailed>(HandlePdfReportFailedAsync);

            ReportLink = string.Empty;
            // Read once here, so a later change to resultService.CurrentResult is not seen by this
            // instance.
            CurrentMeasure = resultService.CurrentResult;
        }

        /// <summary>
        /// Generates PDF report
        /// </summary>
        public void GeneratePdfReport()
        {
            // If the result, its test record or its measurement is missing, nothing starts: no
            // title, no token, and no result message to close the modal.
            if (CurrentMeasure == null || CurrentMeasure.TestRecord == null || CurrentMeasure.OlmMeasurement == null)
                return;

            TitleReportName = CurrentMeasure.TestRecord.Name;

            // Each run gets its own token source, so a cancel from an earlier run cannot affect
            // this one.
            cancellationTokenSource = new CancellationTokenSource();
            reportService.GeneratePdfReport(CurrentMeasure, cancellationTokenSource.Token);
        }

        private void CancelReportGeneration(object arg)
        {
            if (cancellationTokenSource != null)
                cancellationTokenSource.Cancel();
        }

        private void HandlePdfReportGeneratedAsync(OnPdfReportGenerated obj)
        {
            // The link is read from the service only after the success message arrives.
            ReportLink = reportService.ReportLink;
            appStates.PopModalState();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = null;
        }

        private void HandlePdfReportFailedAsync(OnPdfReportFailed obj)
        {
            // When the service reports the run as cancelled, the modal closes without an error
            // alert.
            if (!reportService.IsReportCancelled)
            {
                // Queues the alert on the main thread and does not wait for it, so the modal pop
                // below runs straight away.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await appStates.DisplayAlert(Resources.Resources.PdfErrorTitle, Resources.Resources.PdfErrorMessage, Resources.Resources.Ok);
                });
            }
            appStates.PopModalState();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = null;
        }

        #endregion
    }
}
