/*
 * Drives a modal screen that produces a PDF report for the measurement the result service held
 * when the view model was built. When local reporting applies, GeneratePdfReport starts a 500 ms
 * timer that then runs the local service on the UI thread; otherwise it calls the other report
 * service with a fresh cancellation token. Completion and failure arrive as hub messages, and both
 * handlers act only while a token source exists, so after a cancel or close they do nothing.
 * CloseOperation pops the modal state and drops the token source, and it runs both on cancel and
 * on failure.
 */
using System;
using System.Threading;
using System.Timers;
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Xamarin.Forms;
using Ralsanex.TestFlow.Plugin.Opm.Resources;
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    public class ReportGenerationViewModel : Base.BaseViewModel
    {
        #region properties

        private readonly ApplicationStates appStates;
        private readonly IReportService reportService;
        private readonly ILocalReportService localReportService;
        private CancellationTokenSource cancellationTokenSource;

        public string TitleCancel => Resources.Resources.Cancel;

        public string ReportGenerationWarning => Resources.Resources.ReportGenerationWarning;

        public string TitleReportName
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string ReportLink
        {
            get => Get<string>();
            private set => Set(value);
        }

        public ICommand CancelReportCommand { get; }

        public MeasureCore CurrentMeasure
        {
            get => Get<MeasureCore>();
            private set => Set(value);
        }

        private const string LOCAL_REPORT_VALUE = "Local";
        private System.Timers.Timer localReportTimer;
        private string tfmToken;

        /// <summary>
        /// True only when there is no authentication token, a test-flow handle exists, the app is
        /// off-job and the selected report generation equals "Local". Each read first refreshes
        /// tfmToken and asks the handle again.
        /// </summary>
        public bool IsLocalReportingEnabled
        {
            get
            {
                PopulateTfmToken();
                return string.IsNullOrEmpty(tfmToken) && appStates.TestFlowHandle != null &&
                       appStates.AppMode == ApplicationStates.ApplicationMode.Offjob &&
                       appStates.TestFlowHandle.GetTestFlowInformation(TestFlowMobile.SDK.TestFlowInformation.SelectedReportGeneration)
                           .Equals(LOCAL_REPORT_VALUE);
            }
        }

        public bool IsReportCancelled { get; set; }
        #endregion

        public ReportGenerationViewModel(ApplicationStates appStates, IReportService reportService, ILocalReportService localReportService, IMessageHub messageHub, IOffJobResultService resultService) : base(messageHub)
        {
            this.appStates = appStates;
            this.reportService = reportService;
            this.localReportService = localReportService;
            CancelReportCommand = new Command(CancelReportGeneration);
            Subscribe<OnPdfReportGenerated>(HandlePdfReportGenerated);
            Subscribe<OnPdfReportFailed>(HandlePdfReportFailed);
            ReportLink = string.Empty;
            // The measurement is taken once, here; later changes to the service's current result
            // do not reach this view model.
            CurrentMeasure = resultService.CurrentResult;
            SetTimer();
        }

        private void SetTimer()
        {
            // The timer is created with a 500 ms interval but not started; GeneratePdfReport
            // enables it.
            localReportTimer = new System.Timers.Timer(500);
            localReportTimer.Elapsed += OnTimerElapsed;
        }

        private void PopulateTfmToken()
        {
            tfmToken = string.IsNullOrEmpty(appStates.TestFlowHandle?.TestFlowAuthenticationToken) ? string.Empty : appStates.TestFlowHandle.TestFlowAuthenticationToken;
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first makes the timer fire once per GeneratePdfReport call. Elapsed runs
            // off the UI thread, so generation is handed to the UI thread.
            localReportTimer.Stop();
            TaskRunner.Current.RunOnUiThread(() => { localReportService.GeneratePdfReport(CurrentMeasure); });
        }

        public void GeneratePdfReport()
        {
            // Without a measurement, test record and OPM measurement nothing starts and no new
            // token source is created.
            if (CurrentMeasure == null || CurrentMeasure.TestRecord == null || CurrentMeasure.OpmMeasurement == null)
            {
                return;
            }

            TitleReportName = CurrentMeasure.ReportName;
            // A new source per call; the handlers below treat a non-null source as an active run.
            // The local path never receives this token.
            cancellationTokenSource = new CancellationTokenSource();
            if (IsLocalReportingEnabled)
            {
                localReportTimer.Enabled = true;
            }
            else
            {
                reportService.GeneratePdfReport(CurrentMeasure, cancellationTokenSource.Token);
            }
        }

        private void CancelReportGeneration(object arg)
        {
            try
            {
                IsReportCancelled = true;
                // The source is taken out before Cancel, so the failure the cancel raises finds no
                // run and is ignored; Cancel runs before CloseOperation. Any exception here is
                // swallowed.
                var source = cancellationTokenSource;
                cancellationTokenSource = null;
                source?.Cancel();
                source?.Dispose();
                CloseOperation();
            }
            catch (Exception)
            {
            }
        }

        private void HandlePdfReportGenerated(OnPdfReportGenerated obj)
        {
            // A null source means the run was cancelled or closed, so a late completion does not
            // set the link.
            if (CurrentMeasure == null || cancellationTokenSource == null)
            {
                return;
            }
            
            // The local-or-other choice is evaluated again here, not remembered from
            // GeneratePdfReport.
            ReportLink = IsLocalReportingEnabled ? localReportService.ReportLink : reportService.ReportLink;
        }

        public void CloseOperation()
        {
            // Each call pops one modal state, whether or not a token source exists.
            appStates.PopModalState();
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }
        }

        private void HandlePdfReportFailed(OnPdfReportFailed obj)
        {
            if (CurrentMeasure == null || cancellationTokenSource == null || reportService == null)
            {
                return;
            }

            // The alert is skipped when the report service reports its own run as cancelled; the
            // screen closes either way.
            if (!reportService.IsReportCancelled)
            {
                Device.BeginInvokeOnMainThread(async () => { await appStates.DisplayAlert(Resources.Resources.PdfErrorTitle, Resources.Resources.PdfErrorMessage, Resources.Resources.Ok); });
            }

            CloseOperation();
        }
    }
}
