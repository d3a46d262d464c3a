/*
 * Lets the user pick a measurement type for manual results from a single-select list, and applies
 * the choice to the shared ManualResultViewModel on leaving. The constructor builds one list item
 * per MeasurementType except OpticalReturnLoss, marks the item equal to the current ResultType,
 * and sizes the list. Item property-change handlers keep at most one item selected.
 * SetManualResultType records the choice separately in SelectedResultType, and Cancel compares
 * that with the current type before switching back to the result list.
 */
using System;
using System.Collections.Generic;
using Easy.MessageHub;
using Xamarin.Forms;
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlow.Plugin.Opm.Resources;

using Ralsanex.Opm.Core;
using Ralsanex.Mvvm;
using Ralsanex.Kernos;
using Newtonsoft.Json;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult
{
    class ManualResultTypeViewModel : BaseManualResultViewModel
    {
        /// <summary>
        /// Height is the item count times this value; for example, three items give 132.
        /// </summary>
        private const double ITEM_HEIGHT = 44;
        public const string PROPERTY_MANUAL_RESULT_TYPE_LIST = "ManualResultTypeList";
        public const string PROPERTY_HEIGHT = "Height";

        public List<ManualResultTypeListModel> ManualResultTypeList { get; private set; }

        private readonly BaseManualResultCreationViewModel baseManualResultCreationViewModel;
        private readonly ManualResultViewModel manualResultViewModel;

        public double Height { get; private set; }

        public MeasurementType SelectedResultType { get; set; }

        public ManualResultTypeViewModel(ManualResultViewModel manualResultViewModel, IMessageHub messageHub, BaseManualResultCreationViewModel baseManualResultCreationViewModel)
                : base(messageHub)
        {
            this.manualResultViewModel = manualResultViewModel;
            this.baseManualResultCreationViewModel = baseManualResultCreationViewModel;

            UpdateManualResultTypeList();
        }

        private void UpdateManualResultTypeList()
        {
            ManualResultTypeList = new List<ManualResultTypeListModel>();
            // Starts from the current type, so Cancel changes nothing unless SetManualResultType
            // picked another one.
            SelectedResultType = manualResultViewModel.ResultType;

            foreach (MeasurementType type in Enum.GetValues(typeof(MeasurementType)))
            {
                if (type != MeasurementType.OpticalReturnLoss)
                {
                    ManualResultTypeListModel item = new ManualResultTypeListModel
                    {
                        ManualResultType = type,
                        IsSelected = manualResultViewModel.ResultType == type
                    };
                    item.PropertyChanged += ManualResultItem_PropertyChanged;
                    ManualResultTypeList.Add(item);
                }
            }

            Height = ManualResultTypeList.Count * ITEM_HEIGHT;
        }

        private void ManualResultItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                RefreshTypeSelection(sender as ManualResultTypeListModel);
            }
        }

        private void RefreshTypeSelection(ManualResultTypeListModel manualResult)
        {
            // Deselecting an item leaves the others untouched. Clearing every item, as
            // ResetManualResultTypeList does, therefore runs this handler with no effect.
            if (!manualResult.IsSelected) return;

            foreach (ManualResultTypeListModel resultType in ManualResultTypeList)
            {
                // The handler is detached while each item is set. Otherwise assigning IsSelected
                // would raise PropertyChanged and re-enter this loop.
                resultType.PropertyChanged -= ManualResultItem_PropertyChanged;
                resultType.IsSelected = resultType.ManualResultType == manualResult.ManualResultType && manualResult.IsSelected;
                resultType.PropertyChanged += ManualResultItem_PropertyChanged;
            }
        }

        public void SetManualResultType(MeasurementType manualResultType)
        {
            SelectedResultType = manualResultType;
        }

        public void ResetManualResultTypeList()
        {
            ManualResultTypeList.ForEach(item =>
            {
                if (item.IsSelected)
                    item.IsSelected = false;
            });
        }

        protected override void Cancel()
        {
            // A changed type discards every entered row and starts over with one non-removable
            // row. PopulateCollection may prefill that row from the remembered wavelengths.
            if (manualResultViewModel.ResultType != SelectedResultType)
            {
                manualResultViewModel.ResultType = SelectedResultType;
                manualResultViewModel.ManualResultModelCollection.Clear();
                manualResultViewModel.PopulateCollection(false);
            }
            baseManualResultCreationViewModel.CurrentManualResultView = ManualResultSteps.ManualResult;
        }

        protected override void Next()
        {
            return;
        }
    }
}
