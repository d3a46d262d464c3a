using System;
using System.Threading;
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.Mvvm;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Ralsanex.TestFlowMobile.SDK;
using Xamarin.Forms;
using Timer = System.Timers.Timer;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    /// <summary>
    /// Report generation view model.
    /// </summary>
    /// <seealso cref="BaseViewModel"/>
    public class ReportGenerationViewModel : BaseViewModel
    {
        /// <summary>
        /// Local report title.
        /// </summary>
        private const string LOCAL_REPORT_VALUE = "Local";

        /// <summary>
        /// The application states.
        /// </summary>
        private readonly ApplicationStates appStates;

        /// <summary>
        /// The report service.
        /// </summary>
        private readonly IReportService reportService;

        /// <summary>
        /// The local report service.
        /// </summary>
        private readonly ILocalReportService localReportService;

        /// <summary>
        /// Cancellation token source.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// The local report timer.
        /// </summary>
        private Timer localReportTimer;

        /// <summary>
        /// Gets or sets a value indicating whether the report has been canceled.
        /// </summary>
        /// <value><c>true</c> iff the report has been canceled, <c>false</c> otherwise.</value>
        public bool IsReportCancelled { get; set; }

        /// <summary>
        /// Gets a value indicating whether the local report is enabled.
        /// </summary>
        /// <value><c>true</c> iff the local report is enabled, <c>false</c> otherwise.</value>
        public bool IsLocalReportEnabled => string.Compare(LOCAL_REPORT_VALUE, appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.ReportingModeInResultUploadRequest), StringComparison.InvariantCultureIgnoreCase) == 0
                                         && appStates.TestFlowHandle.TestFlowAuthenticationToken == null;

        /// <summary>
        /// Gets the cancel report command.
        /// </summary>
        /// <value>The cancel report command.</value>
        public ICommand CancelReportCommand { get; }

        /// <summary>
        /// Gets the cancel title.
        /// </summary>
        /// <value>The cancel title.</value>
        public string TitleCancel => Resources.Resources.Cancel;

        /// <summary>
        /// Gets or sets the name of the title report.
        /// </summary>
        /// <value>The name of the title report.</value>
        public string TitleReportName
        {
            get => Get<string>();
            private set => Set(value);
        }

        /// <summary>
        /// Gets the report link.
        /// </summary>
        /// <value>The report link.</value>
        public string ReportLink
        {
            get => Get<string>();
            private set => Set<string>(value);
        }

        /// <summary>
        /// Gets or sets the current measure.
        /// </summary>
        /// <value>The current measure.</value>
        public MeasureCore CurrentMeasure
        {
            get => Get<MeasureCore>();
            private set => Set(value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGenerationViewModel"/> class.
        /// </summary>
        /// <param name="appStates">The application states.</param>
        /// <param name="localReport">The local report.</param>
        /// <param name="reportService">The report service.</param>
        /// <param name="messageHub">The message hub.</param>
        /// <param name="resultService">The result service.</param>
        public ReportGenerationViewModel(
            ApplicationStates appStates,
            ILocalReportService localReport,
            IReportService reportService,
            IMessageHub messageHub,
            IOffJobResultService resultService)
            : base(messageHub)
        {
            this.appStates = appStates;
            this.reportService = reportService;
            this.localReportService = localReport;

            CancelReportCommand = new Command(CancelReportGeneration);

            Subscribe<OnPdfReportGenerated>(HandlePdfReportGeneratedAsync);
            Subscribe<OnPdfReportFailed>(HandlePdfReportFailedAsync);

            // Starts empty, so bound views show no link until a generated event arrives.
            this.ReportLink = string.Empty;
            // The measure is read once at construction; later changes to the result service's
            // current result are not picked up.
            this.CurrentMeasure = resultService.CurrentResult;

            // The timer is only created here; it does not run until GeneratePdfReport enables it,
            // so a local report starts about 500 ms after that call.
            SetTimer();
        }

        /// <summary>
        /// Sets the timer.
        /// </summary>
        private void SetTimer()
        {
            this.localReportTimer = new Timer(500);
            this.localReportTimer.Elapsed += OnTimerElapsed;
        }

        /// <summary>
        /// Handler the timer event elapsed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event arg.</param>
        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping first makes each enable fire once. Otherwise the timer would repeat and
            // regenerate the report every 500 ms.
            this.localReportTimer.Stop();

            // Elapsed is raised on a thread-pool thread, so local generation is moved to the UI
            // thread. This path gets no cancellation token.
            TaskRunner.Current.RunOnUiThread(() => this.localReportService.GeneratePdfReport(this.CurrentMeasure));
        }

        /// <summary>
        /// Generates the pdf report.
        /// </summary>
        public void GeneratePdfReport()
        {
            // Without a measure, test record or OLM measurement, nothing starts: no title, no
            // token source and no report.
            if (this.CurrentMeasure == null || this.CurrentMeasure.TestRecord == null || this.CurrentMeasure.OlmMeasurement == null)
            {
                return;
            }

            TitleReportName = this.CurrentMeasure.OlmMeasurement.TestMetadata.Name;
            // A fresh source for each generation. The event handlers treat a null source as
            // "nothing in progress".
            cancellationTokenSource = new CancellationTokenSource();

            // Local mode needs the reporting mode to equal "Local", ignoring case, and no
            // authentication token.
            if (IsLocalReportEnabled)
            {
                this.localReportTimer.Enabled = true;
            }
            else
            {
                reportService.GeneratePdfReport(this.CurrentMeasure, cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Cancels the report command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void CancelReportGeneration(object obj)
        {
            try
            {
                this.IsReportCancelled = true;

                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Cancel();
                }

                // This also runs when no source exists, so the modal state is popped on every
                // cancel. Any exception here is swallowed.
                CancelOperation();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles the pdf report generated asynchronous.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void HandlePdfReportGeneratedAsync(OnPdfReportGenerated obj)
        {
            // After cancel or failure the source is null, so a late "generated" event is ignored.
            if (CurrentMeasure == null || cancellationTokenSource == null || appStates == null)
            {
                return;
            }

            // The mode is evaluated again here, so the link comes from whichever service the
            // current mode selects.
            ReportLink = IsLocalReportEnabled
                        ? this.localReportService.ReportLink
                        : this.reportService.ReportLink;
        }

        /// <summary>
        /// Cancels the operation.
        /// </summary>
        public void CancelOperation()
        {
            // This pops on every call, even when no generation is in progress.
            appStates.PopModalState();

            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Handles the pdf report failed asynchronous.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void HandlePdfReportFailedAsync(OnPdfReportFailed obj)
        {
            if (CurrentMeasure == null || cancellationTokenSource == null || this.reportService == null)
            {
                return;
            }

            // No alert when the report service has recorded a cancel, so a user cancel does not
            // show an error.
            if (!this.reportService.IsReportCancelled)
            {
                // The alert is queued on the main thread and not awaited; cleanup below runs
                // before it is dismissed.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await appStates.DisplayAlert(
                        Resources.Resources.PdfErrorTitle,
                        Resources.Resources.PdfErrorMessage,
                        Resources.Resources.Ok);
                });
            }

            // Cleanup runs whether or not the alert is shown.
            CancelOperation();
        }
    }
}
