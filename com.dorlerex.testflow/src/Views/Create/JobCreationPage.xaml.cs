/*
 * Builds an editable table of job properties for job creation and keeps JobPropertiesModel in sync
 * with it. Each row is an EditPropertyControl in a ViewCell, created for the four fixed general
 * properties and for any custom properties. Text edits flow back into the model through the
 * PropertyChanged handlers. Tapping a row either opens the view model's predefined-value list or
 * focuses the entry. AutoRefresh clears and rebuilds the whole section, so the rows reflect the
 * model's current values.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Create;

using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;

using System.Collections.Generic;

namespace Ralsanex.TestFlowNGMobile.App.Views.Create
{
  public partial class JobCreationPage : ContentView
  {
    readonly JobsViewModel jobsViewModel;
    readonly JobPropertiesModel jobPropertiesModel;
    JobCreationViewModel jobCreationViewModel;
    /// <summary>
    /// Maps each key, which must equal a GeneralProperties DisplayName, to its localized row label;
    /// UpdateGeneralProperties searches it backwards by label.
    /// </summary>
    Dictionary<string, string> allowedProperties;

    public JobCreationPage(JobsViewModel jobsViewModel, JobPropertiesModel jobPropertiesModel)
    {
      this.jobPropertiesModel = jobPropertiesModel;
      this.jobsViewModel = jobsViewModel;
      // InitializeComponent must run first, because the later steps reach title, mainLayout and
      // jobTableSection from the XAML, and SetPropertiesSection reads both fields assigned above.
      InitializeComponent();
      FillUpAllowedProperties();
      SetHeaderSection();
      SetPropertiesSection();
    }

    void SetHeaderSection()
    {
      // Sets the labels if iOS or Android
      if (Device.RuntimePlatform == Device.iOS)
      {
        title.Text = ResourceTestFlowMobile.DORLEREX_JOBPROPERTIES_TITLE.ToUpper();
        title.TextColor = Color.Gray;
        mainLayout.BackgroundColor = Color.FromHex("#efeff4");
        extendedTableView.Margin = new Thickness(0, -18, 0, 0);
      }
      else
      {
        title.Text = ResourceTestFlowMobile.DORLEREX_JOBPROPERTIES_TITLE;
        title.FontSize = 16;
        title.TextColor = TestFlowNgMobileApplication.MainForegroundColor();
        mainLayout.BackgroundColor = Color.Transparent;
      }
    }

    public void AutoRefresh()
    {
      var jobTableSection = (TableSection) FindByName("jobTableSection");

      // Without clearing, each refresh would append a second copy of every row.
      jobTableSection.Clear();

      FillUpAllowedProperties();
      SetHeaderSection();
      SetPropertiesSection();
    }

    void FillUpAllowedProperties()
    {
      allowedProperties = new Dictionary<string, string>
      {
        {"Company", ResourceTestFlowMobile.GENERAL_COMPANY},
        {"Customer", ResourceTestFlowMobile.GENERAL_CUSTOMER},
        {"Location A", ResourceTestFlowMobile.GENERAL_LOCATION_A},
        {"Location B", ResourceTestFlowMobile.GENERAL_LOCATION_B}
      };

    }

    void SetPropertiesSection()
    {
      var jobTableSection = (TableSection)FindByName("jobTableSection");

      // With a selected job, each allowed key must match a general property by DisplayName, since
      // First throws otherwise; hidden properties get no row.
      if (jobsViewModel.SelectedJob != null)
      {
        foreach (KeyValuePair<string,string> allowedProperty in allowedProperties)
        {
          var job = jobsViewModel.SelectedJob.Job.GeneralProperties.First(gen => gen.DisplayName == allowedProperty.Key);

          if (job.Visible)
          {
            string value = string.Empty;

            // Picks the model field for this key; value stays empty for a key not listed here.
            switch (allowedProperty.Key)
            {
              case "Location A":
                value = jobPropertiesModel.LocationA;
                break;
              case "Location B":
                value = jobPropertiesModel.LocationB;
                break;
              case "Customer":
                value = jobPropertiesModel.Customer;
                break;
              case "Company":
                value = jobPropertiesModel.Company;
                break;
            }

            // A property that has predefined values gets a disabled entry, so its value is chosen
            // from the list opened on tap.
            AddTableSection(jobTableSection, allowedProperty.Key, allowedProperty.Value, value,
                UpdateGeneralProperties, job.PredefinedValues.Any());
          }
        }

        if (jobPropertiesModel.CustomProperties != null)
        {
          foreach (CustomPropertyModel customProperty in jobPropertiesModel.CustomProperties)
          {
            // Custom properties use their Key as both display name and label, which lets
            // UpdateCustomProperties find them by Label; each key must also exist among the job's
            // general properties.
            AddTableSection(jobTableSection, customProperty.Key, customProperty.Key, customProperty.Value,
                UpdateCustomProperties, jobsViewModel.SelectedJob.Job.GeneralProperties
                .First(item => item.DisplayName == customProperty.Key).PredefinedValues.Any());
          }
        }
      }
      else
      {
        // Without a selected job, all four rows are shown, empty and editable.
        foreach (string key in allowedProperties.Keys)
        {
          AddTableSection(jobTableSection, key, allowedProperties[key], string.Empty,
              UpdateGeneralProperties, false);
        }
      }
    }

    void AddTableSection(TableSection tableSection, string displayName, string name, string value, System.ComponentModel.PropertyChangedEventHandler updateProperties, bool isPredefined)
    {
      var entry = new EditPropertyControl
      {
        DisplayName = displayName,
        Label = name,
        Placeholder = ResourceTestFlowMobile.PLACEHOLDER_OPTIONAL,
        IsEntryEnable = !isPredefined, // IsPredefined enabled, entry is disabled, otherwise, entry is enabled
        TextMaxSize = 256,
        Text = value
      };

      // The handler passed in decides which part of JobPropertiesModel this row writes to.
      entry.PropertyChanged += updateProperties;
      entry.EntryControlTapped += EditPropertyControl_OnTapped;
      var gestureRecognizer = new TapGestureRecognizer();

      // Taps on the inner entry and on the surrounding control both go to the same handler.
      gestureRecognizer.Tapped += EditPropertyControl_OnTapped;
      entry.GestureRecognizers.Add(gestureRecognizer);

      var viewCell = new ViewCell();
      viewCell.View = entry;

      tableSection.Add(viewCell);
    }

    void EditPropertyControl_OnTapped(object sender, EventArgs e)
    {
      var entry = (EditPropertyControl)sender;
      // BindingContext is read at tap time, so the page must be bound to a JobCreationViewModel by
      // then.
      jobCreationViewModel = (JobCreationViewModel) BindingContext;

      if (jobCreationViewModel.JobViewModel != null)
      {
        jobCreationViewModel.SelectedGeneralProperty = jobCreationViewModel.JobViewModel.Job.GeneralProperties.First(item=> item.DisplayName == entry.DisplayName);

        if (jobCreationViewModel.SelectedGeneralProperty.PredefinedValues.Any())
        {
          // The current text is handed over before the list command runs, with the tapped control
          // as its parameter.
          jobCreationViewModel.CurrentPredefinedProperty = entry.Text;
          jobCreationViewModel.PredefinedListCommand.Execute(sender);
        }
        else
        {
          entry.FocusEntry();
        }
      }
      else
      {
        entry.FocusEntry();
      }
    }


    void UpdateCustomProperties(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only Text changes are copied; other control property changes are ignored.
      if (e.PropertyName == EditPropertyControl.TextProperty.PropertyName)
      {
        var editPropertyControl = (EditPropertyControl)sender;

        if (jobPropertiesModel.CustomProperties == null)
        {
          return;
        }

        // Every custom property whose Key equals the row label takes the new text.
        foreach (CustomPropertyModel customProperty in jobPropertiesModel.CustomProperties)
        {
          if (customProperty.Key == editPropertyControl.Label)
          {
            customProperty.Value = editPropertyControl.Text;
          }
        }
      }
    }

    void UpdateGeneralProperties(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == EditPropertyControl.TextProperty.PropertyName)
      {
        var editPropertyControl = (EditPropertyControl)sender;
        // Recovers the key from the localized label: a row labelled with GENERAL_COMPANY's text
        // resolves to key Company and writes jobPropertiesModel.Company.
        var allowedProperty = allowedProperties.First(s => s.Value == editPropertyControl.Label);

        switch (allowedProperty.Key)
        {
          case "Location A":
            jobPropertiesModel.LocationA = editPropertyControl.Text;
            break;
          case "Location B":
            jobPropertiesModel.LocationB = editPropertyControl.Text;
            break;
          case "Customer":
            jobPropertiesModel.Customer = editPropertyControl.Text;
            break;
          case "Company":
            jobPropertiesModel.Company = editPropertyControl.Text;
            break;
        }
      }
    }
  }
}
