/*
 * Fills the on-job average mode page header and loads the matching stored result into the off-job
 * result service. Refresh runs when Load is called and again on each SyncCompleted message, so a
 * finished sync reloads the result from file. The result is read from ResultsStorage using the
 * current test's properties. It is then assigned to offJobResultService.CurrentResult, the
 * property the other view models here read.
 */
using Easy.MessageHub;
using Ralsanex.Olm;
using Ralsanex.Olx.Core;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class OnJobAverageModePageViewModel : Base.BaseViewModel
    {
        #region FIELDS

        private readonly Services.ITestFlowResultService testFlowResultService;
        private readonly Services.IOffJobResultService offJobResultService;
        private readonly ResultsStorage resultsStorage;

        #endregion

        #region PROPERTIES

        public string HeaderTitle { get => Get<string>(); set => Set(value); }

        public bool IsTestExecuted { get => Get<bool>(); set => Set(value); }

        #endregion

        #region CONSTRUCTOR

        public OnJobAverageModePageViewModel(
            Services.ITestFlowResultService testFlowResultService,
            Services.IOffJobResultService offJobResultService,
            IMessageHub messageHub,
            ResultsStorage resultsStorage) 
            : base(messageHub)
        {
            this.testFlowResultService = testFlowResultService;
            this.offJobResultService = offJobResultService;
            this.resultsStorage = resultsStorage;

            Subscribe<SyncCompleted>(OnSyncCompleted);
        }

        #endregion

        #region EVENT HANDLERS

        private void OnSyncCompleted(SyncCompleted obj)
        {
            Refresh();
        }

        #endregion

        #region PUBLIC METHODS

        public void Load()
        {
            Refresh();
        }

        private void Refresh()
        {
            // Returns with nothing changed when the current test has no info. CurrentTest itself
            // must be non-null here.
            if (testFlowResultService.CurrentTest.TestInfo == null) 
                return;

            var testProperites = testFlowResultService.CurrentTest.TestInfo.TestProperties;
            HeaderTitle = testProperites.DisplayName;
            // The flag is true when the test has a completed result.
            IsTestExecuted = testProperites.Results.CompletionStatus == TestFlowMobile.SDK.CompletionStatus.Completed;
            // Assigned regardless of IsTestExecuted, so a test that has not been executed still
            // replaces the current result with whatever storage returns for it.
            offJobResultService.CurrentResult = resultsStorage.GetResultFromFile(testProperites);
        }

        #endregion
    }
}
