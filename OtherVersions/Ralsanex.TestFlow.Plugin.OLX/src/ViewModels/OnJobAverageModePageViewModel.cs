/*
 * Fills the average-mode page header and its executed flag from the current TestFlow test's
 * properties, then loads the stored result for that test into the off-job result service as its
 * current result. The same refresh runs when the page calls Load and whenever a SyncCompleted
 * message arrives.
 */
using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class OnJobAverageModePageViewModel : BaseViewModel
    {
        #region Private
        private readonly ITestFlowResultService testFlowResultService;
        private readonly IOffJobResultService offJobResultService;
        private readonly ResultsStorage resultsStorage;
        #endregion

        #region Public
        public string HeaderTitle
        {
          get => Get<string>();
          set => Set(value);
        }
        public bool IsTestExecuted
        {
            get => Get<bool>();
            set => Set(value);
        }
        #endregion

        #region Constructor
        public OnJobAverageModePageViewModel(ITestFlowResultService testFlowResultService,
          IOffJobResultService offJobResultService,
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

        #region Functional

        private void OnSyncCompleted(SyncCompleted obj)
        {
            Refresh();
        }

        public void Load()
        {
            Refresh();
        }


        private void Refresh()
        {
            // Without test info nothing is updated, so the header, the flag and the current result
            // keep their previous values.
            if (testFlowResultService.CurrentTest.TestInfo == null)
            {
                return;
            }

            TestProperties testProperties = testFlowResultService.CurrentTest.TestInfo.TestProperties;
            HeaderTitle = testProperties.DisplayName;
            // True only when the completion status equals the enum's default value.
            IsTestExecuted = testProperties.Results.CompletionStatus == default(CompletionStatus);

          // Load OLM file from previous test runs
          offJobResultService.CurrentResult = resultsStorage.GetResultFromFile(testProperties);
        }
        #endregion
    }
}
