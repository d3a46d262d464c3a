/*
 * Lets the user choose the wavelength of ManualResultViewModel.SelectedResult, either from a fixed
 * preset list or as a custom entry kept apart from that list. The constructor preselects the
 * preset whose value equals the row's wavelength; if none matches, it copies that wavelength into
 * the custom entry and selects it. SetWavelength writes the chosen value onto the row, by display
 * name for presets or through TrimLeadingZeros for the custom entry. Cancel applies a selected
 * custom entry and returns to the result list.
 */
using System.Collections.Generic;
using System.Linq;
using Easy.MessageHub;
using Ralsanex.Opm.Core;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult
{
    public sealed class ManualResultWavelengthViewModel : BaseManualResultViewModel
    {
        internal const string PROPERTY_MANUAL_RESULT_WAVELENGTH_LIST = "ManualResultWavelengthList";

        private List<ManualResultWavelengthListModel> manualResultWavelengthList;
        public List<ManualResultWavelengthListModel> ManualResultWavelengthList
        {
            get { return manualResultWavelengthList; }
        }

        private readonly BaseManualResultCreationViewModel baseManualResultCreationViewModel;
        private readonly ManualResultViewModel manualResultViewModel;

        /// <summary>
        /// Not part of the preset list, so the list's single-select handler never deselects it.
        /// ResetCustomWavelength clears it explicitly.
        /// </summary>
        private ManualResultWavelengthListModel customWavelength;
        internal ManualResultWavelengthListModel CustomWavelength
        {
            get { return customWavelength; }
        }

        public ManualResultWavelengthViewModel(ManualResultViewModel manualResultViewModel, IMessageHub messageHub, BaseManualResultCreationViewModel baseManualResultCreationViewModel) : base(messageHub)
        {
            this.baseManualResultCreationViewModel = baseManualResultCreationViewModel;
            this.manualResultViewModel = manualResultViewModel;
            PopulateWaveLengthList();
        }

        private void PopulateWaveLengthList()
        {
            manualResultWavelengthList = new ManualWavelengthList();

            customWavelength = new ManualResultWavelengthListModel
            {
                IsSelected = false,
                WavelengthValue = string.Empty
            };

            foreach (var manualResultWavelengthListModel in manualResultWavelengthList)
            {
                if (manualResultViewModel.SelectedResult != null && 
                    manualResultWavelengthListModel.WavelengthValue == manualResultViewModel.SelectedResult.Wavelength)
                {
                    manualResultWavelengthListModel.IsSelected = true;
                }
            }

            // When no preset matches, the custom entry takes the row's wavelength. A row whose
            // wavelength is still null or empty therefore also opens with the custom entry
            // selected.
            if (!manualResultWavelengthList.Any(a => a.IsSelected) && 
                manualResultViewModel.SelectedResult != null)
            {
                customWavelength.WavelengthValue = manualResultViewModel.SelectedResult.Wavelength;
                customWavelength.IsSelected = true;
            }
        }

        internal void SetWavelength(string selectedWavelength)
        {
            // Does nothing when no row is selected.
            if (manualResultViewModel.SelectedResult == null ||
                customWavelength == null)
                return;

            // A selected custom entry takes precedence over the argument. "01310" is stored as
            // "1310", and text that does not parse, such as "abc", is stored as typed.
            if (customWavelength.IsSelected)
            {
                manualResultViewModel.SelectedResult.Wavelength = manualResultViewModel.TrimLeadingZeros(customWavelength.WavelengthValue);
                return;
            }
            else
            {
                // Presets are looked up by display name, so "1550 nm" stores "1550". An unknown
                // name stores null on the row.
                manualResultViewModel.SelectedResult.Wavelength = manualResultWavelengthList?.Where(a => a.WavelengthDisplayName == selectedWavelength)?.FirstOrDefault()?.WavelengthValue;
            }
        }

        /// <summary>
        /// Clears every preset. The handler ignores deselections, so nothing else changes.
        /// </summary>
        internal void ResetWavelengthList()
        {
            manualResultWavelengthList.ForEach(item =>
            {
                if (item.IsSelected)
                    item.IsSelected = false;
            });
        }

        public void ResetCustomWavelength()
        {
            customWavelength.IsSelected = false;
        }


        protected override void Cancel()
        {
            // Only a selected custom entry is applied here; a preset choice reaches the row only
            // through SetWavelength.
            if (customWavelength.IsSelected)
                SetWavelength(customWavelength.WavelengthValue);

            baseManualResultCreationViewModel.CurrentManualResultView = ManualResultSteps.ManualResult;
        }

        protected override void Next()
        {
            return;
        }
    }

    /// <summary>
    /// A list pre-filled with the preset wavelengths, each keyed by its stored value and shown with
    /// its display text, that keeps at most one preset selected.
    /// </summary>
    internal sealed class ManualWavelengthList : List<ManualResultWavelengthListModel>
    {
        /// <summary>
        /// Keys are the values stored on a row, and values are the display names that SetWavelength
        /// matches.
        /// </summary>
        private readonly Dictionary<string, string> waveLengthList = new Dictionary<string, string>
        {
            {"830", "830 nm" },
            {"850", "850 nm" },
            {"980", "980 nm" },
            {"1300", "1300 nm" },
            {"1310", "1310 nm" },
            {"1450", "1450 nm" },
            {"1490", "1490 nm" },
            {"1550", "1550 nm" },
            {"1577", "1577 nm" },
            {"1590", "1590 nm" },
            {"1625", "1625 nm" }
        };

        public ManualWavelengthList()
        {
            foreach (var item in waveLengthList)
            {
                ManualResultWavelengthListModel model = new ManualResultWavelengthListModel
                {
                    WavelengthValue = item.Key,
                    WavelengthDisplayName = item.Value,
                    IsSelected = false
                };
                model.PropertyChanged += WavelengthListModel_PropertyChanged;
                base.Add(model);
            }
        }

        private void WavelengthListModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                RefreshIdentifierTypeSelection(sender as ManualResultWavelengthListModel);
            }
        }

        private void RefreshIdentifierTypeSelection(ManualResultWavelengthListModel wavelengthListModel)
        {
            // Only a newly selected preset drives the update. Every preset whose value differs is
            // then set to false; for example, choosing "1550" clears "1310".
            if (wavelengthListModel.IsSelected)
            {
                foreach (ManualResultWavelengthListModel wavelength in this)
                {
                    wavelengthListModel.PropertyChanged -= WavelengthListModel_PropertyChanged;
                    wavelength.IsSelected = wavelength.WavelengthValue == wavelengthListModel.WavelengthValue && wavelengthListModel.IsSelected;
                    wavelengthListModel.PropertyChanged += WavelengthListModel_PropertyChanged;
                }
            }
        }
    }
}
