/*
 * Drives the report template selection step. GetReportTemplate asks the report service for
 * templates that match the selected job's test category types, and the service's received and
 * failed events then fill or clear the observable list. On receipt, the list keeps only default
 * summary templates and templates listing the job measurement type, sorted by category and then
 * display name, with the job summary template preselected. Single selection is kept by reacting to
 * each item's IsSelected changes. Offline state, failure and cancel all end by clearing the list,
 * resetting the generation step and popping the modal page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Report;
using Ralsanex.TestFlowNG.ViewModels.Services;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Newtonsoft.Json;

namespace Ralsanex.TestFlowNG.ViewModels.Reports
{
    public class ReportTemplateSelectionViewModel : BaseCreationViewModel
    {
        private const string SUMMARY_CATEGORY = "Summary";
        private const string JOB_SUMMARY_REPORT_TYPE = "JOB";
        private const string JOB_SUMMARY_TEMPLATE = "SummaryJobTemplate.xlsx";
        /// <summary>
        /// Row height for each template; Height is the row count times this, so 5 templates give
        /// 220.
        /// </summary>
        private const double ITEM_HEIGHT = 44;
        private readonly ApplicationStates appStates;
        private readonly ReportService reportService;
        private readonly TestFlowDialogService dialogService;
        private readonly BaseReportGenerationViewModel baseReportGenerationViewModel;
        private readonly JobsViewModel jobsViewModel;
        /// <summary>
        /// A new one is created for each request in GetReportTemplate and disposed on failure or on
        /// cancellation before templates arrive.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellationTokenSource;

        private bool isTemplateReceived;

        public bool IsTemplateReceived
        {
            get => isTemplateReceived;
            private set => ChangeProperty(nameof(IsTemplateReceived), value, ref isTemplateReceived);
        }

        private bool isErrorOccured;

        public bool IsErrorOccured
        {
            get => isErrorOccured;
            private set => ChangeProperty(nameof(IsErrorOccured), value, ref isErrorOccured);
        }

        /// <summary>
        /// Filled only by the received-event handler; emptied by PopPage and the failure handler.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ReportTemplateViewModel> ReportTemplateList { get; }

        /// <summary>
        /// Set on receipt to the preselected template and again whenever an item becomes selected.
        /// </summary>
        public ReportTemplate SelectedTemplate { get; set; }

        private double height;

        public double Height
        {
            get => height;
            private set => ChangeProperty(nameof(Height), value, ref height);
        }

        /// <summary>
        /// Subscribes to report service events at once, so Dispose is needed to unsubscribe;
        /// IsTemplateReceived starts false, so Next does nothing until templates arrive.
        /// </summary>
        public ReportTemplateSelectionViewModel(
            ApplicationStates appStates,
            ReportService reportService,
            TestFlowDialogService dialogService,
            BaseReportGenerationViewModel baseReportGenerationViewModel,
            JobsViewModel jobsViewModel)
        {
            this.appStates = appStates;
            this.dialogService = dialogService;
            this.baseReportGenerationViewModel = baseReportGenerationViewModel;
            this.reportService = reportService;
            this.jobsViewModel = jobsViewModel;
            IsTemplateReceived = false;
            ReportTemplateList = new System.Collections.ObjectModel.ObservableCollection<ReportTemplateViewModel>();
            SubscribeReportEvents();
        }

        /// <summary>
        /// Clears the list and resets the generation step first, then pops the modal page off the
        /// UI thread.
        /// </summary>
        private void PopPage()
        {
            ReportTemplateList.Clear();
            baseReportGenerationViewModel.CurrentReportGenerationView = ReportGenerationSteps.None;
            TaskRunner.Current.RunNotOnUiThread(() => appStates.PopModalPage());
        }

        /// <summary>
        /// Being async void, it must catch its own exceptions. The awaited call's result is not
        /// used; the list is filled by ReportService_ReportTemplateReceived when the service raises
        /// OnTemplateReceived.
        /// </summary>
        public async void GetReportTemplate()
        {
            try
            {
                // Flags are reset first so a repeated call starts clean; a cancel flag left over
                // from an earlier run would otherwise hide the failure dialog.
                reportService.IsReportCancelled = false;
                IsTemplateReceived = false;
                IsErrorOccured = false;

                // Offline: the error is flagged, the dialog is shown without waiting and the page
                // is left, with no request or token source made.
                if (!SynchronizationService.Instance.Online)
                {
                    IsErrorOccured = true;
                    dialogService.ShowDialog(DialogMessage.OfflineTemplateError);

                    PopPage();
                    return;
                }

                cancellationTokenSource = new System.Threading.CancellationTokenSource();

                // Throws if no job is selected or its category list is null, which lands in the
                // catch below.
                var testCategoryTypes = jobsViewModel.SelectedJob.Job.TestCategories.ToList().Select(t => t.Type).ToList();

                await reportService.GetReportTemplateListAsync(testCategoryTypes, cancellationTokenSource.Token);
            }
            catch (Exception)
            {
                // Any exception from the steps above shows the job-in-use dialog, then cancels and
                // pops the page, all off the UI thread.
                TaskRunner.Current.RunNotOnUiThread(() =>
                {
                    dialogService.ShowDialogAndWait(DialogMessage.DeletedJobInUse);
                    CancelReportGeneration();
                });
            }
        }

        /// <summary>
        /// Each item set false raises PropertyChanged, but RefreshTemplateSelection acts only on
        /// selections, so this deselects without side effects.
        /// </summary>
        public void ResetTestTypes()
        {
            foreach (var item in ReportTemplateList.Where(item => item.IsSelected))
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Unsubscribes before base disposal so the service stops calling into this instance.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeEvents();
            base.Dispose();
        }

        private void SubscribeReportEvents()
        {
            if (reportService != null)
            {
                reportService.OnTemplateReceived += ReportService_ReportTemplateReceived;
                reportService.OnTemplateFailed += ReportService_ReportTemplateFailed;
            }
        }

        private void UnsubscribeEvents()
        {
            if (reportService != null)
            {
                reportService.OnTemplateReceived -= ReportService_ReportTemplateReceived;
                reportService.OnTemplateFailed -= ReportService_ReportTemplateFailed;
            }
        }

        private void ReportService_ReportTemplateFailed()
        {
            // Runs off the UI thread because ShowDialogAndWait blocks until dismissed; list, flag
            // and token source are cleaned up only after the dialog closes.
            TaskRunner.Current.RunNotOnUiThread(() =>
            {
                // No dialog wanted when back button has been pressed
                if (!reportService.IsReportCancelled)
                {
                    dialogService.ShowDialogAndWait(reportService.ErrorDialogMessage);
                }

                ReportTemplateList.Clear();
                IsErrorOccured = true;
                cancellationTokenSource?.Dispose();
                PopPage();
            });
        }

        /// <summary>
        /// Keeps a template when it is in the Summary category and flagged default, or when its
        /// measurement types contain the exact entry JOB. Example: a default Summary template, a
        /// non-default Summary one and one listing JOB leave two items, ordered by category, then
        /// display name.
        /// </summary>
        private void ReportService_ReportTemplateReceived(List<ReportTemplate> templateList)
        {
            // Select only default summary templates and job templates, then order
            var filterTemplateList = templateList.Where(t => (t.Category == SUMMARY_CATEGORY && t.Metadata.IsDefaultTemplate) || t.MeasurementType.Contains(JOB_SUMMARY_REPORT_TYPE))
                .ToList().OrderBy(t => t.Category).ThenBy(tmp => tmp.Metadata.DisplayName).ToList();

            // Old rows are removed before new ones are added, so a repeated receipt does not
            // duplicate them.
            ReportTemplateList.Clear();

            // Deferred query: the view models are created only as the loop below enumerates it.
            var assignedList = filterTemplateList.Select(template => new ReportTemplateViewModel
            {
                DisplayName = template.Metadata.DisplayName,
                Template = template,
                IsEditable = true,
            });

            foreach (var item in assignedList)
            {
                // Preselection is set before the handler is attached, so it does not reach
                // RefreshTemplateSelection; the name match is exact and case-sensitive.
                item.IsSelected = string.Equals(item.Template.Name, JOB_SUMMARY_TEMPLATE);
                item.PropertyChanged += ReportTemplateViewModel_PropertyChanged;
                ReportTemplateList.Add(item);
            }

            // SelectedTemplate stays null if no template is named SummaryJobTemplate.xlsx or the
            // server list is empty.
            SelectedTemplate = ReportTemplateList.FirstOrDefault(templateViewModel => templateViewModel.IsSelected)?.Template;
            // Sizes the list to its rows; setting IsTemplateReceived last is what lets Next
            // advance.
            Height = ReportTemplateList.Count * ITEM_HEIGHT;
            IsTemplateReceived = true;
        }

        /// <summary>
        /// Reacts only to IsSelected changes and passes the changed item on.
        /// </summary>
        private void ReportTemplateViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ReportTemplateViewModel.IsSelected))
            {
                RefreshTemplateSelection(sender as ReportTemplateViewModel);
            }
        }

        /// <summary>
        /// Keeps one selection: when an item becomes selected, every other item is set false and
        /// SelectedTemplate follows the chosen one, matched by TemplateId. Deselecting changes
        /// nothing, so SelectedTemplate keeps its last value.
        /// </summary>
        private void RefreshTemplateSelection(ReportTemplateViewModel templateViewModel)
        {
            if (templateViewModel.IsSelected)
            {
                foreach (var listItem in ReportTemplateList)
                {
                    // The selected item's handler is detached around each write so its own
                    // IsSelected assignment does not re-enter here; other items still fire with
                    // false, which returns at once.
                    templateViewModel.PropertyChanged -= ReportTemplateViewModel_PropertyChanged;

                    if (listItem.Template.TemplateId == templateViewModel.Template.TemplateId)
                    {
                        listItem.IsSelected = templateViewModel.IsSelected;
                        SelectedTemplate = templateViewModel.Template;
                    }
                    else
                    {
                        listItem.IsSelected = false;
                    }

                    templateViewModel.PropertyChanged += ReportTemplateViewModel_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Advances to the report step only after templates have arrived; before that the call does
        /// nothing.
        /// </summary>
        protected override void Next()
        {
            if (IsTemplateReceived)
            {
                baseReportGenerationViewModel.CurrentReportGenerationView = ReportGenerationSteps.Report;
            }
        }

        protected override void Cancel()
        {
            CancelReportGeneration();
        }

        /// <summary>
        /// Marks the report cancelled so a later failure event shows no dialog, cancels the pending
        /// request if templates have not arrived, and pops the page in every case through finally.
        /// </summary>
        private void CancelReportGeneration()
        {
            try
            {
                reportService.IsReportCancelled = true;

                // The token source is cancelled and disposed only while the request may still be
                // running; once templates are in, it is left alone.
                if (!IsTemplateReceived)
                {
                    cancellationTokenSource?.Cancel();
                    cancellationTokenSource?.Dispose();
                }
            }
            catch (Exception)
            {
                // Catch if cancellationTokenSource has been disposed already
                cancellationTokenSource = null;
            }
            finally
            {
                PopPage();
            }
        }
    }

    /// <summary>
    /// Maps the JSON keys top, skip, count and templates onto properties by name through Newtonsoft
    /// attributes.
    /// </summary>
    public class TemplateResponseModel
    {
        [JsonProperty("top")]
        public long Top { get; set; }

        [JsonProperty("skip")]
        public long Skip { get; set; }

        [JsonProperty("count")]
        public long Count { get; set; }

        [JsonProperty("templates")]
        public List<ReportTemplate> Templates { get; set; }
    }

    /// <summary>
    /// One server template; Category, MeasurementType, Metadata and Name drive the filtering and
    /// preselection above.
    /// </summary>
    public class ReportTemplate
    {
        [JsonProperty("templateId")]
        public Guid TemplateId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("created")]
        public DateTimeOffset Created { get; set; }

        [JsonProperty("updated")]
        public DateTimeOffset Updated { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("measurementType")]
        public List<string> MeasurementType { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("metadata")]
        public TemplateMetadata Metadata { get; set; }
    }

    /// <summary>
    /// DisplayName is both the sort key and the row label; IsDefaultTemplate is read from the JSON
    /// key defaultTemplate.
    /// </summary>
    public class TemplateMetadata
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("maximumNumberOfItems")]
        public long MaximumNumberOfItems { get; set; }

        [JsonProperty("defaultTemplate")]
        public bool IsDefaultTemplate { get; set; }
    }
}
