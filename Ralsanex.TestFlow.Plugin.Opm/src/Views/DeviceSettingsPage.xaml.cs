/*
 * Settings page that lets the user choose between two power units through a pair of check boxes
 * that behave as a single choice, kept in step with the view model. The constructor and
 * OnAppearing check the box matching the view model's SelectedPowerUnit while the change handlers
 * are detached. PowerUnitSelected detaches the handlers, stores the unit and sets both boxes, then
 * reattaches them. Tapping a cell toggles its box, which reaches the same handler.
 */
using System;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class DeviceSettingsPage : ContentPage
    {
        private readonly DeviceSettingsViewModel deviceSettingsViewModel;

        public DeviceSettingsPage(DeviceSettingsViewModel viewModel)
        {
            InitializeComponent();

            // Only one of the two toolbar layouts is shown, chosen by platform.
            if (Device.RuntimePlatform == Device.Android)
            {
                toolbarLayoutForAndroid.IsVisible = true;
                toolbarLayoutForiOS.IsVisible = false;
            }
            else
            {
                toolbarLayoutForAndroid.IsVisible = false;
                toolbarLayoutForiOS.IsVisible = true;
            }
            
            // A null view model is tolerated: no box is pre-checked and the handler returns early.
            BindingContext = deviceSettingsViewModel = viewModel;
            
            if (deviceSettingsViewModel != null)
            {
                // If the stored unit matches neither resource string, both boxes stay as the XAML
                // left them.
                if (deviceSettingsViewModel.SelectedPowerUnit == Opm.Resources.Resources.dBmUnit)
                {
                    ChkDbmUnit.IsChecked = true;
                }
                else if (deviceSettingsViewModel.SelectedPowerUnit == Opm.Resources.Resources.WattUnit)
                {
                    ChkWattUnit.IsChecked = true;
                }
            }

            SubscribeToCheckedChanged();
        }

        private void SubscribeToCheckedChanged()
        {
            ChkDbmUnit.CheckedChanged += PowerUnitSelected;
            ChkWattUnit.CheckedChanged += PowerUnitSelected;
        }

        private void UnsubscribeFromCheckedChanged()
        {
            ChkDbmUnit.CheckedChanged -= PowerUnitSelected;
            ChkWattUnit.CheckedChanged -= PowerUnitSelected;
        }

        private void PowerUnitSelected(object sender, CheckedChangedEventArgs e)
        {
            if (sender == null || deviceSettingsViewModel == null)
                return;

            // Detaching first keeps the two IsChecked writes below from re-entering this handler.
            UnsubscribeFromCheckedChanged();

            var selectedPowerUnit = (CheckBox) sender;

            // Either change on a box lands here, so unchecking an already checked dBm box
            // re-checks it; a box cannot be cleared directly.
            if (selectedPowerUnit.Id == ChkDbmUnit.Id)
            {
                deviceSettingsViewModel.SetCurrentPowerUnit(deviceSettingsViewModel.DbmUnit);
                ChkDbmUnit.IsChecked = true;
                ChkWattUnit.IsChecked = false;
            }
            else if (selectedPowerUnit.Id == ChkWattUnit.Id)
            {
                deviceSettingsViewModel.SetCurrentPowerUnit(deviceSettingsViewModel.WattUnit);
                ChkDbmUnit.IsChecked = false;
                ChkWattUnit.IsChecked = true;
            }
            
            SubscribeToCheckedChanged();
        }

        protected override void OnAppearing()
        {
            // The handlers are detached so this re-sync does not call SetCurrentPowerUnit again.
            UnsubscribeFromCheckedChanged();
            
            if (deviceSettingsViewModel != null)
            {
                if (deviceSettingsViewModel.SelectedPowerUnit == Opm.Resources.Resources.dBmUnit)
                {
                    ChkDbmUnit.IsChecked = true;
                }
                else if (deviceSettingsViewModel.SelectedPowerUnit == Opm.Resources.Resources.WattUnit)
                {
                    ChkWattUnit.IsChecked = true;
                }
            }
            
            SubscribeToCheckedChanged();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Detached so no check box change while hidden reaches the view model.
            UnsubscribeFromCheckedChanged();
            base.OnDisappearing();
        }

        private void Cell_OnTapped(object sender, EventArgs e)
        {
            var cell = (ViewCell) sender;

            // index 0 is the cell's layout, index 1 within it is the check box
            var storedCheckBox = (CheckBox) cell.LogicalChildren[0].LogicalChildren[1];

            // The toggle raises CheckedChanged, which reaches PowerUnitSelected while the page is
            // visible.
            storedCheckBox.IsChecked = !storedCheckBox.IsChecked;
        }
    }
}
