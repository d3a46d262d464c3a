/*
 * Lets the user choose the verdict of the manual result row held in
 * ManualResultViewModel.SelectedResult. The constructor builds three items in the order Pass,
 * Fail, None, and marks an item selected when it equals that row's current verdict, so
 * SelectedResult must already be set. Property-change handlers keep a single item selected.
 * SetVerdict writes the chosen verdict straight onto the row, and Cancel only returns to the
 * result list.
 */
using System.Collections.Generic;
using Easy.MessageHub;
using Xamarin.Forms;

using Ralsanex.TestFlowMobile.SDK;

using Ralsanex.Opm.Core;
using Ralsanex.Mvvm;
using Ralsanex.Kernos;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult
{
    public sealed class ManualResultVerdictViewModel : BaseManualResultViewModel
    {
        private const double ITEM_HEIGHT = 44;
        internal const string PROPERTY_MANUAL_RESULT_VERDICT_LIST = "ManualResultVerdictList";

        public List<ManualResultVerdictListModel> ManualResultVerdictList { get; private set; }

        private readonly BaseManualResultCreationViewModel baseManualResultCreationViewModel;
        private readonly ManualResultViewModel manualResultViewModel;

        public double Height { get; private set; }

        public ManualResultVerdictViewModel(ManualResultViewModel manualResultViewModel, IMessageHub messageHub, BaseManualResultCreationViewModel baseManualResultCreationViewModel)
            : base(messageHub)
        {
            this.baseManualResultCreationViewModel = baseManualResultCreationViewModel;
            this.manualResultViewModel = manualResultViewModel;

            ManualResultVerdictList = new List<ManualResultVerdictListModel>();

            PopulateList(TestVerdict.Pass);
            PopulateList(TestVerdict.Fail);
            PopulateList(TestVerdict.None);

            // There are always three items, so the height is 3 × 44 = 132.
            Height = ManualResultVerdictList.Count * ITEM_HEIGHT;
        }

        private void PopulateList(TestVerdict testVerdict)
        {
            ManualResultVerdictListModel item = new ManualResultVerdictListModel
            {
                Verdict = testVerdict,
                IsSelected = manualResultViewModel.SelectedResult.Verdict == testVerdict,
                ImageName = VerdictImage(testVerdict)
            };
            item.PropertyChanged += Item_PropertyChanged;
            ManualResultVerdictList.Add(item);
        }

        /// <summary>
        /// Maps Pass and Fail to their small image file names. None, and any other verdict, gets an
        /// empty name.
        /// </summary>
        private string VerdictImage(TestVerdict testVerdict)
        {
            switch (testVerdict)
            {
                case TestVerdict.Pass:
                    return "opm_SmallPASS.png";
                case TestVerdict.Fail:
                    return "opm_SmallFAIL.png";
                default:
                    return "";
            }
        }

        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                RefreshVerdictSelection(sender as ManualResultVerdictListModel);
            }
        }

        private void RefreshVerdictSelection(ManualResultVerdictListModel manualResult)
        {
            // Only a newly selected item drives the update. Each item is then set to true when its
            // verdict matches the selected one and to false otherwise; for example, selecting Fail
            // clears Pass and None.
            if (manualResult.IsSelected)
            {
                foreach (ManualResultVerdictListModel verdict in ManualResultVerdictList)
                {
                    // Detaching the handler around the assignment stops each item's change from
                    // re-entering this method.
                    verdict.PropertyChanged -= Item_PropertyChanged;
                    verdict.IsSelected = verdict.Verdict == manualResult.Verdict && manualResult.IsSelected;
                    verdict.PropertyChanged += Item_PropertyChanged;
                }
            }
        }

        public void SetVerdict(TestVerdict verdict)
        {
            // Writes onto the row that GoToVerdictView stored in SelectedResult, regardless of
            // which list item is selected.
            manualResultViewModel.SelectedResult.Verdict = verdict;
        }

        public void ResetVerdict()
        {
            // Sets each item to false. The handler ignores deselections, so no cascade follows and
            // the row's stored verdict stays unchanged.
            ManualResultVerdictList.ForEach(x => x.IsSelected = false);
        }

        protected override void Cancel()
        {
            baseManualResultCreationViewModel.CurrentManualResultView = ManualResultSteps.ManualResult;
        }

        protected override void Next()
        {
            return;
        }
    }
}
