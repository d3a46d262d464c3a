/*
 * Runs one report generation for the job selected in JobsViewModel, using the template chosen in
 * ReportTemplateSelectionViewModel. GenerateReport checks connectivity and the job, builds a
 * timestamped PDF name and awaits ReportService. The outcome arrives through the OnReportGenerated
 * and OnReportFailed events attached in the constructor. Each outcome handler sets ReportLink and
 * IsReportFinished and then detaches both handlers, and cancelling detaches them too. Closing goes
 * through PopPage, which also resets the step shared with BaseReportGenerationViewModel.
 */
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Services;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;
using System;
using System.Globalization;

namespace Ralsanex.TestFlowNG.ViewModels.Reports
{
    public class ReportGenerationViewModel : BaseCreationViewModel
    {
        public const string JOB_SUMMARY_TEMPLATE_CATEGORY = "JOB";
        /// <summary>
        /// Fourteen digits from year down to second on a 24-hour clock, with no separators, so the
        /// file name gains no ':' or '/' characters.
        /// </summary>
        const string REPORT_DATE_TIME_FORMAT = "yyyyMMddHHmmss";
        readonly ApplicationStates appStates;
        readonly ReportService reportService;
        /// <summary>
        /// Null until the first GenerateReport call. Each call creates a new source, which the
        /// cancel path cancels and the failure handler disposes.
        /// </summary>
        System.Threading.CancellationTokenSource cancellationTokenSource;
        readonly JobsViewModel jobsViewModel;
        readonly TestFlowDialogService dialogService;
        readonly ReportTemplateSelectionViewModel reportTemplateSelectionViewModel;
        bool isReportFinished;
        string _reportWaitText;
        readonly BaseReportGenerationViewModel baseReportGenerationViewModel;



        public DelegateCommand CancelReportCommand { get; private set; }

        public string TitleReportName { get; private set; }


        /// <summary>
        /// The report file name
        /// </summary>
        public string ReportFileName { get; private set; }

        public bool IsReportFinished
        {
            get { return isReportFinished; }
            private set { this.ChangeProperty<bool>(nameof(IsReportFinished), value, ref isReportFinished); }
        }

        public string ReportWaitText
        {
            get { return _reportWaitText; }
            private set { this.ChangeProperty(nameof(ReportWaitText), value, ref _reportWaitText); }
        }

        public string ReportLink { get; private set; }

        public ReportGenerationViewModel(ApplicationStates appStates, ReportService reportService,
            JobsViewModel jobsViewModel, TestFlowDialogService dialogService, ReportTemplateSelectionViewModel reportTemplateSelectionViewModel,
            BaseReportGenerationViewModel baseReportGenerationViewModel)
        {
            this.appStates = appStates;
            this.jobsViewModel = jobsViewModel;
            this.dialogService = dialogService;
            this._reportWaitText = ResourceTestFlowMobile.REPORT_GENERATION_WAIT_MESSAGE;
            this.reportTemplateSelectionViewModel = reportTemplateSelectionViewModel;
            this.baseReportGenerationViewModel = baseReportGenerationViewModel;
            CancelReportCommand = new DelegateCommand(CancelReportGeneration);

            this.reportService = reportService;
            // SelectedJob is dereferenced here, so a job must already be selected when this view
            // model is built; the title is not refreshed later.
            TitleReportName = jobsViewModel.SelectedJob.JobName;
            
            
            IsReportFinished = false;
            // Handlers are attached only here, and every outcome and the cancel path detach them,
            // so one instance follows the result of a single generation.
            SubscribeReportEvents();
        }


        public async void GenerateReport()
        {            
            // Cleared first, so a cancel from an earlier run does not suppress the error dialog in
            // the failure handler.
            reportService.IsReportCancelled = false;            
            // When offline, show the error and close the modal without contacting the service.
            if (!SynchronizationService.Instance.Online)
            {
                dialogService.ShowDialog(DialogMessage.OfflineReportError);
                PopPage();
                return;
            }

            if (jobsViewModel.SelectedJob == null)
            {
                return;
            }

            var selectedTemplate = reportTemplateSelectionViewModel.SelectedTemplate;

            cancellationTokenSource = new System.Threading.CancellationTokenSource();

            string dateTime = DateTime.Now.ToString(REPORT_DATE_TIME_FORMAT, CultureInfo.InvariantCulture);

            // For example, job 'Site A' gives 'Site A - ' followed by the 14-digit stamp and
            // '.pdf'.
            ReportFileName = $"{jobsViewModel.SelectedJob.JobName} - {dateTime}.pdf";

            // Completion is reported by the subscribed events, not by this await, so nothing
            // follows it here.
            await reportService.GenerateReportAsync(jobsViewModel.SelectedJob, reportTemplateSelectionViewModel.SelectedTemplate, cancellationTokenSource.Token, ReportFileName);
            
        }

        /// <summary>
        /// Resets the shared step to None before popping the modal page through
        /// TaskRunner.Current.RunNotOnUiThread.
        /// </summary>
        public void PopPage()
        {
            baseReportGenerationViewModel.CurrentReportGenerationView = ReportGenerationSteps.None;
            TaskRunner.Current.RunNotOnUiThread(() => {
                appStates.PopModalPage(); }
            ); 
        }

        public override void Dispose()
        {            
            if (reportService != null)
            {
                reportService.OnReportGenerated -= ReportService_ReportGenerated;
                reportService.OnReportFailed -= ReportService_ReportGenerationFailed;
            }
            base.Dispose();
        }

        void SubscribeReportEvents()
        {
            if (reportService != null)
            {
                reportService.OnReportGenerated += ReportService_ReportGenerated;
                reportService.OnReportFailed += ReportService_ReportGenerationFailed;
            }
        }
        void UnsubscribeEvents()
        {
            if (reportService != null)
            {
                reportService.OnReportGenerated -= ReportService_ReportGenerated;
                reportService.OnReportFailed -= ReportService_ReportGenerationFailed;
            }
        }

        /// <summary>
        /// The work goes through TaskRunner. When the user did not cancel, the wait text is cleared
        /// and ShowDialogAndWait runs before IsReportFinished turns true; a cancelled run skips the
        /// dialog.
        /// </summary>
        private void ReportService_ReportGenerationFailed()
        {
            TaskRunner.Current.RunNotOnUiThread(() =>
            {
                if (!reportService.IsReportCancelled)
                {
                    ReportWaitText = string.Empty;
                    dialogService.ShowDialogAndWait(reportService.ErrorDialogMessage);
                }

                ReportLink = string.Empty;
                IsReportFinished = true;
                this.cancellationTokenSource?.Dispose();
                UnsubscribeEvents();
            });
        }

        void ReportService_ReportGenerated()
        {

            // Unlike the failure handler, this does not go through TaskRunner. A large report
            // first shows LARGE_REPORT_NOT_SUPPORTED formatted with the template's
            // MaximumNumberOfItems; for example, a limit of 500 fills the first placeholder with
            // 500. The link is still read afterwards.
            if (reportService.IsLargeReport)
            {
                int maxNumberOfItems = Convert.ToInt32(reportTemplateSelectionViewModel.SelectedTemplate.Metadata.MaximumNumberOfItems);
                IDialogInfo largeReportMessage = dialogService.GetDialogInfo(DialogMessage.LargeReportError);
                largeReportMessage.Message = string.Format(ResourceTestFlowMobile.LARGE_REPORT_NOT_SUPPORTED, maxNumberOfItems);
                dialogService.ShowDialogAndWait(largeReportMessage);
            }
            ReportLink = reportService.ReportLink;            
            IsReportFinished = true;
            UnsubscribeEvents();


        }



        void CancelReportGeneration()
        {
            try
            {
                // The flag is set before cancelling, so a failure raised by the cancellation skips
                // the error dialog.
                reportService.IsReportCancelled = true;
                cancellationTokenSource?.Cancel();
                UnsubscribeEvents();
            }
            catch (Exception ex)
            {
               // If cancelling throws, the source is dropped, and the finally block still closes
               // the page.
               cancellationTokenSource = null;                
            }
            finally
            {
                PopPage(); 
            }

        }




        protected override void Next()
        {
        }

        protected override void Cancel()
        {
            // CancelReportGeneration already resets the step through PopPage; the step is set to
            // None again afterwards.
            CancelReportGeneration();
            baseReportGenerationViewModel.CurrentReportGenerationView = ReportGenerationSteps.None;
        }


    }
}
