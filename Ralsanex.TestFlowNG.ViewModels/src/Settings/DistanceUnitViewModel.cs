/*
 * Builds one DistanceUnit item per DistanceUnitType value and checks the one whose name equals the
 * stored preference string. Whenever one item is checked, the other items are cleared.
 * SetDistanceUnit stores a chosen type's name in user preferences and hands it to the shared
 * SettingsViewModel, while ResetDistanceUnitList unchecks all items.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Create;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;

namespace Ralsanex.TestFlowNG.ViewModels.Settings
{
    public class DistanceUnitViewModel : BaseViewModel
    {
        /// <summary>
        /// Height is the item count times this, e.g. an enum with three values gives 132.
        /// </summary>
        const double itemHeight = 44;

        public static readonly string PropertyDistanceUnitsList = "DistanceUnitList";
        public static readonly string PropertyHeight = "Height";

        private readonly IUserPreferences userPreferences;
        private readonly SettingsViewModel settingsViewModel;

        public List<DistanceUnit> DistanceUnitList { get; private set; }
        public double Height { get; private set; }

        public DistanceUnitViewModel(IUserPreferences userPreferences, SettingsViewModel settingsViewModel)
        {
            this.userPreferences = userPreferences;
            this.settingsViewModel = settingsViewModel;

            DistanceUnitList = new List<DistanceUnit>();

            UpdateDistanceUnitList();
        }

        private void UpdateDistanceUnitList()
        {
            foreach (DistanceUnitType distanceUnitType in Enum.GetValues(typeof(DistanceUnitType)))
            {
                // If the stored preference matches no enum name, every item starts unchecked.
                var distanceUnit = new DistanceUnit { DistanceUnitType = distanceUnitType, IsSelected = userPreferences.DistanceUnit == distanceUnitType.ToString()};
                // Subscribing after the initializer has set IsSelected keeps list building from
                // running the selection refresh.
                distanceUnit.PropertyChanged += DistanceUnitItem_PropertyChanged;
                DistanceUnitList.Add(distanceUnit);
            }

            this.Height = DistanceUnitList.Count * itemHeight;
        }

        private void DistanceUnitItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == DistanceUnit.PropertyIsSelected)
            {
                RefreshDistanceUnitSelection(sender as DistanceUnit);
            }
        }

        private void RefreshDistanceUnitSelection(DistanceUnit distanceUnit)
        {
            // Unchecking an item changes nothing else, so the list may end with no item checked.
            if (distanceUnit.IsSelected)
            {
                foreach (DistanceUnit item in DistanceUnitList)
                {
                    // Unsubscribing while IsSelected is written keeps these writes from
                    // re-entering this method; the handler is restored right after each item.
                    item.PropertyChanged -= DistanceUnitItem_PropertyChanged;

                    // The item of the same type keeps true and every other editable item is set to
                    // false.
                    if (item.DistanceUnitType == distanceUnit.DistanceUnitType && item.IsEditable)
                    {
                        item.IsSelected = distanceUnit.IsSelected;
                    }
                    else if (item.IsEditable)
                    {
                        item.IsSelected = false;
                    }

                    item.PropertyChanged += DistanceUnitItem_PropertyChanged;
                }
            }
        }

        public void SetDistanceUnit(DistanceUnitType distanceUnitType)
        {
            // Stored as the enum name, the same form the constructor compares with.
            userPreferences.DistanceUnit = distanceUnitType.ToString();
            // Goes through SettingsViewModel's ChangeProperty setter so the settings page can pick
            // up the new unit.
            settingsViewModel.DistanceUnitPreference = userPreferences.DistanceUnit;
        }

        public void ResetDistanceUnitList()
        {
            DistanceUnitList.ForEach(delegate(DistanceUnit item)
            {
                // Each uncheck reaches the handler, but RefreshDistanceUnitSelection ignores false
                // values, so no other item is touched.
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                }
            });
        }
    }
}
