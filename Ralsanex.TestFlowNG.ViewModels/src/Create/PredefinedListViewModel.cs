/*
 * Lists the choices for one general property of the job being created: a None entry, one entry per
 * predefined value and, for editable properties, a free-text custom entry.
 * SetPredefinedPropertyType runs once in the constructor and reads
 * jobCreationModel.SelectedGeneralProperty and CurrentPredefinedProperty, so both must be set
 * before construction. UpdateCreateJobProperties turns the selection back into a value and stores
 * it on the JobCreationViewModel. Cancel does that and then returns the flow to the CreateJob
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Settings;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    public class PredefinedListViewModel : BaseCreationViewModel
    {
        public static readonly string PropertyPredefinedPropertyList = "PredefinedPropertyList";

        private readonly TestCreationModel testCreationModel;
        private readonly TestFlowDialogService dialogService;
        private readonly BaseJobTestCreationViewModel baseJobTestCreationViewModel;
        private readonly JobCreationViewModel jobCreationModel;

        /// <summary>
        /// Free-text entry; it stays null when the property is not editable.
        /// </summary>
        private PredefinedViewModel customPredefinedProperty;

        private List<PredefinedViewModel> predefinedPropertyList;

        /// <summary>
        /// Display text of the None entry. It also stands in PredefinedProperty for "no value"
        /// until UpdateCreateJobProperties maps it to an empty string.
        /// </summary>
        private readonly String NONE_VALUE = ResourceTestFlowMobile.PREDEFINED_NONE;

        private String predefinedProperty;

        public PredefinedListViewModel(TestFlowDialogService dialogService, BaseJobTestCreationViewModel baseJobTestCreationViewModel, TestCreationModel testCreationModel, JobCreationViewModel jobCreationViewModel)
        {
            this.dialogService = dialogService;
            this.baseJobTestCreationViewModel = baseJobTestCreationViewModel;
            this.testCreationModel = testCreationModel;
            jobCreationModel = jobCreationViewModel;
            SetPredefinedPropertyType();
        }

        public String PredefinedProperty
        {
            get => predefinedProperty;
            // Plain field with no change notification.
            set => predefinedProperty = value;
        }

        public String SelectedPropertyName
        {
            get => jobCreationModel.SelectedGeneralProperty.DisplayName;
        }

        public PredefinedViewModel CustomPredefinedProperty => customPredefinedProperty;

        public List<PredefinedViewModel> PredefinedPropertyList => predefinedPropertyList;

        public IGeneralProperty SelectedPredefinedProperty => jobCreationModel.SelectedGeneralProperty;

        /// <summary>
        /// Clears IsSelected on every listed entry. The custom entry is not in this list and is
        /// cleared by ResetCustomPredefined instead.
        /// </summary>
        public void ResetPredefinedProperties()
        {
            predefinedPropertyList.ForEach(delegate(PredefinedViewModel item)
            {
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                }
            });
        }

        public void ResetCustomPredefined()
        {
            if (customPredefinedProperty != null)
            {
                customPredefinedProperty.IsSelected = false;
            }
        }

        protected override void Cancel()
        {
            AssignPredefinedPropertyType();
        }

        /// <summary>
        /// Does nothing here; the value is applied through Cancel or UpdateCreateJobProperties.
        /// </summary>
        protected override void Next()
        {
        }


        private void SetPredefinedPropertyType()
        {
            predefinedPropertyList = new List<PredefinedViewModel>();
            var selectedProperty = jobCreationModel.SelectedGeneralProperty;

            PredefinedProperty = jobCreationModel.CurrentPredefinedProperty;

            var predefinedValue = jobCreationModel.SelectedGeneralProperty.PredefinedValues;

            PredefinedViewModel noneViewModel;
            noneViewModel = new PredefinedViewModel();
            noneViewModel.DisplayName = NONE_VALUE;
            // None is selected when the current value matches no predefined value and is either
            // empty or on a property that is not editable. With values A and B, a current value of
            // C on an editable property leaves None off and selects the custom entry showing C.
            // The same value on a non-editable property selects None.
            noneViewModel.IsSelected = !predefinedValue.Any(a => string.Equals(a.Value, PredefinedProperty)) &&
                                       (string.IsNullOrEmpty(PredefinedProperty) || !selectedProperty.IsEditEnable);
            noneViewModel.IsEditable = true;

            predefinedPropertyList.Add(noneViewModel);

            if (noneViewModel.IsSelected)
            {
                // PredefinedProperty becomes NONE_VALUE so that the name lookup below finds the
                // None entry.
                PredefinedProperty = NONE_VALUE;
            }

            foreach (var predefinedItem in predefinedValue)
            {
                var defaultPredefined = new PredefinedViewModel();
                defaultPredefined.DisplayName = predefinedItem.Value;
                defaultPredefined.IsEditable = true;

                predefinedPropertyList.Add(defaultPredefined);
            }

            // Selects the entry whose text equals the current value, if any; with a current value
            // of A, the A entry is selected.
            var defaultPredefinedSelected =
                predefinedPropertyList.FirstOrDefault(predefined =>
                    string.Equals(predefined.DisplayName, PredefinedProperty));

            if (defaultPredefinedSelected != null)
            {
                defaultPredefinedSelected.IsSelected = true;
            }


            if (selectedProperty.IsEditEnable)
            {

                // Custom is selected when no predefined value matches and None is not selected. It
                // shows the current text only in that case and otherwise starts empty.
                customPredefinedProperty = new PredefinedViewModel
                {
                    IsSelected = !jobCreationModel.SelectedGeneralProperty.PredefinedValues
                                     .Any(item => string.Equals(item.Value, PredefinedProperty)) &&
                                 !noneViewModel.IsSelected,
                    IsEditable = selectedProperty.IsEditEnable
                };
                customPredefinedProperty.DisplayName =
                    customPredefinedProperty.IsSelected ? PredefinedProperty : String.Empty;
            }
        }

        private void AssignPredefinedPropertyType()
        {
            UpdateCreateJobProperties();

            baseJobTestCreationViewModel.CurrentJobTestCreationView = JobTestCreationSteps.CreateJob;
        }

        /// <summary>
        /// Resolves the value: NONE_VALUE becomes empty, and then a selected custom entry overrides
        /// it with its own text.
        /// </summary>
        public void UpdateCreateJobProperties()
        {
            if (PredefinedProperty == NONE_VALUE)
            {
                PredefinedProperty = string.Empty;
            }

            if (customPredefinedProperty != null && customPredefinedProperty.IsSelected)
            {
                PredefinedProperty = customPredefinedProperty.DisplayName;
            }

            // Basic info properties map by exact display name onto five JobCreationViewModel
            // fields; any other basic info name changes nothing.
            if (jobCreationModel.SelectedGeneralProperty.Category == GeneralPropertyCategory.BasicInfo)
            {
                switch (jobCreationModel.SelectedGeneralProperty.DisplayName)
                {
                    case "Job":
                        jobCreationModel.Job = PredefinedProperty;

                        break;
                    case "Company":
                        jobCreationModel.Company = PredefinedProperty;

                        break;
                    case "Customer":
                        jobCreationModel.Customer = PredefinedProperty;

                        break;
                    case "Location A":
                        jobCreationModel.LocationA = PredefinedProperty;

                        break;
                    case "Location B":
                        jobCreationModel.LocationB = PredefinedProperty;

                        break;
                }
            }
            else
            {
                // Other properties are stored in CustomProperties by display name. First needs a
                // matching key and throws InvalidOperationException when there is none.
                var predefinedSelected = jobCreationModel.CustomProperties.First(customProp =>
                    customProp.Key == jobCreationModel.SelectedGeneralProperty.DisplayName);
                predefinedSelected.Value = PredefinedProperty;
            }
        }
    }
}
