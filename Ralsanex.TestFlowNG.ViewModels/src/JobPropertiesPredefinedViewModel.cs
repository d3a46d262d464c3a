/*
 * Builds the pick list for choosing a predefined value for one job property and writes the chosen
 * value back. The constructor reads the selected general property and its current value from the
 * shared JobPropertiesViewModel. It builds a list whose first row is a None entry, followed by one
 * row per predefined value, and marks the matching row selected. For editable properties it also
 * creates a separate free-text custom item outside the list. UpdateCurrentJobProperties turns the
 * selection back into a string and stores it on JobPropertiesViewModel, and the two reset methods
 * clear the list rows and the custom item separately.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNGMobile.MobileResources;
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;

namespace Ralsanex.TestFlowNG.ViewModels
{
	public class JobPropertiesPredefinedViewModel : BaseViewModel
	{
		/// <summary>
		/// Height of one row; Height is the row count times this.
		/// </summary>
		private const double ITEM_HEIGHT = 44;
        private string predefinedValue;
		/// <summary>
		/// The None row's display text, also kept in PredefinedValue as a marker and turned into an
		/// empty string before saving.
		/// </summary>
		private string NONE_VALUE = ResourceTestFlowMobile.PREDEFINED_NONE;
        private readonly JobPropertiesViewModel jobPropertiesViewModel;
        /// <summary>
        /// Free-text item outside predefinedList, created only when the property allows editing and
        /// null otherwise, which is why callers check for null.
        /// </summary>
        private PredefinedViewModel customPredefinedValue;
        public const string PROPERTY_PREDEFINED_VALUE_LIST = "PredefinedList";
        public const string PROPERTY_HEIGHT = "Height";
        private double height;
        /// <summary>
        /// The first entry is the None row.
        /// </summary>
        private List<PredefinedViewModel> predefinedList;
        

        public PredefinedViewModel CustomPredefinedValue
        {
            get { return customPredefinedValue; }
        }

        /// <summary>
        /// Holds the display text of the current choice; setting it raises no change notification.
        /// </summary>
        public string PredefinedValue
		{
			get { return predefinedValue; }
			set { predefinedValue = value; }
		}

        public double Height
        {
            get { return height; }
            set
            {
                height = value;
            }
        }

		public List<PredefinedViewModel> PredefinedList
		{
			get { return predefinedList; }
			set 
			{ 
				predefinedList = value; 
				
			}
		}

        /// <summary>
        /// Reads through to JobPropertiesViewModel on each access instead of keeping a copy.
        /// </summary>
        public IGeneralProperty SelectedPredefinedProperty
        {
            get
            {
                return jobPropertiesViewModel.SelectedGeneralProperty;
            }
        }

		/// <summary>
		/// The list must be built before Height is computed from its count, and the close command
		/// is given this view model before it is exposed.
		/// </summary>
		public JobPropertiesPredefinedViewModel(JobPropertiesViewModel jobPropertiesViewModel,
            JobsViewModel jobsViewModel, CloseJobPreDefinedValueCommand closeModalPageCommand)
		{
			this.jobPropertiesViewModel = jobPropertiesViewModel;
			this.predefinedList = PopulatePredefinedList();
            // For example, three predefined values give four rows including None, so Height = 4 ×
            // 44 = 176.
            this.height = predefinedList.Count * ITEM_HEIGHT;

            closeModalPageCommand.Initialize(this);
            CloseCommand = closeModalPageCommand;
		}

        public System.Windows.Input.ICommand CloseCommand { get; private set; }


        /// <summary>
        /// Assigns the field as well as returning it, so the constructor's assignment stores this
        /// same list.
        /// </summary>
        private List<PredefinedViewModel> PopulatePredefinedList()
		{
			predefinedList = new List<PredefinedViewModel>();

			var jobProperty = jobPropertiesViewModel.SelectedGeneralProperty;
			
			// Starts from the property's stored value, which may be replaced by the None text
			// below.
			PredefinedValue = jobPropertiesViewModel.CurrentPredefinedProperty;
			
			var predefinedValues = jobPropertiesViewModel.SelectedGeneralProperty.PredefinedValues;
			var nonPredefinedValue = new PredefinedViewModel();
			nonPredefinedValue.DisplayName = NONE_VALUE;
            nonPredefinedValue.IsEditable = true;

            // None is selected only when the current value matches no predefined value and it is
            // empty or the property is not editable. With values A and B and current X, an
            // editable property keeps X as custom text, while a non-editable one falls back to
            // None.
            nonPredefinedValue.IsSelected = !predefinedValues.Any(a => string.Equals(a.Value, PredefinedValue)) &&
                (string.IsNullOrEmpty(PredefinedValue) || jobProperty.IsEditEnable == false);
			
			predefinedList.Add(nonPredefinedValue);
			
			if (nonPredefinedValue.IsSelected)
			{
				// Replacing the value with the None text lets the text lookup below find and
				// select the None row.
				PredefinedValue = NONE_VALUE;
			}
			
			foreach (var item in predefinedValues)
			{
				var property = new PredefinedViewModel();
				property.DisplayName = item.Value;
                property.IsEditable = true;
				
				predefinedList.Add(property);
			}
			
			// Matches by text and takes the first hit; when the value is custom text, no row
			// matches and none is selected here.
			var selectedPredefinedvalue = predefinedList.FirstOrDefault(predefined => string.Equals(predefined.DisplayName, PredefinedValue));
			if (selectedPredefinedvalue != null)
			{
				selectedPredefinedvalue.IsSelected = true;
			}
            
            if(jobProperty.IsEditEnable == true)
            {
                customPredefinedValue = new PredefinedViewModel();
                // For an editable property this is true only for non-empty text that matches no
                // predefined value; for current X, the custom item is selected and shows "X".
                customPredefinedValue.IsSelected = !jobPropertiesViewModel.SelectedGeneralProperty.PredefinedValues.Any(item => string.Equals(item.Value, PredefinedValue)) 
                    && !nonPredefinedValue.IsSelected;
                customPredefinedValue.IsEditable = jobProperty.IsEditEnable;
                // An unselected custom item starts with empty text.
                customPredefinedValue.DisplayName = customPredefinedValue.IsSelected ? PredefinedValue : string.Empty;
            }

            return predefinedList;
		}

		/// <summary>
		/// The None marker becomes an empty string first, then a selected custom item overrides it,
		/// and only then is the value stored.
		/// </summary>
		public void UpdateCurrentJobProperties()
		{
            if(PredefinedValue == NONE_VALUE)
            {
				PredefinedValue = string.Empty;
            }
            
            if (customPredefinedValue != null && customPredefinedValue.IsSelected)
            {
                PredefinedValue = customPredefinedValue.DisplayName;
            }

            // BasicInfo properties map by display name to four fixed fields, and any other
            // BasicInfo name is silently dropped. Other categories go to the custom property whose
            // Key equals the display name, and First throws InvalidOperationException if none
            // matches.
            if (jobPropertiesViewModel.SelectedGeneralProperty.Category == GeneralPropertyCategory.BasicInfo)
            {
                switch (jobPropertiesViewModel.SelectedGeneralProperty.DisplayName)
                {
                    case "Company":
                        jobPropertiesViewModel.Company = PredefinedValue;
                        break;
                    case "Customer":
                        jobPropertiesViewModel.CustomerName = PredefinedValue;
                        break;
                    case "Location A":
                        jobPropertiesViewModel.LocationA = PredefinedValue;
                        break;
                    case "Location B":
                        jobPropertiesViewModel.LocationB = PredefinedValue;
                        break;
                }
            }
            else { jobPropertiesViewModel.CustomProperties.First(customProp => customProp.Key == jobPropertiesViewModel.SelectedGeneralProperty.DisplayName).Value = PredefinedValue; }
			
		}

        /// <summary>
        /// Clears only the custom item; ResetValue clears the list rows.
        /// </summary>
        public void ResetCustomValue()
        {
            if(customPredefinedValue != null)  customPredefinedValue.IsSelected = false;
        }

		/// <summary>
		/// The custom item is not part of predefinedList, so this leaves its selection untouched.
		/// </summary>
		public void ResetValue()
		{
			predefinedList.ForEach(item =>
			{
				if (item.IsSelected)
				{
					item.IsSelected = false;
				}
			});
		}
	}
}
