/*
 * Builds an editable form of job properties inside a table view and writes each edit back to a
 * JobPropertiesViewModel. The constructor creates the table with one section and captures the
 * selected job. AutoRefresh fills that section: a job name row, then one row per visible allowed
 * general property, then one per custom property. Each row is an EditPropertyControl whose Text
 * changes reach the matching view model property through PropertyChanged handlers. A tap either
 * opens the predefined-value modal page or focuses the entry, and it also replaces the stored view
 * model with the current BindingContext.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using static Ralsanex.TestFlowNG.ViewModels.ApplicationStates;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Thread = System.Threading.Thread;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using System.Linq;
using System.ComponentModel;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    public class JobPropertiesPage : ContentView
    {
        /// <summary>
        /// Taken once from SelectedJob at construction, so later selection changes are not seen
        /// here; its Job.GeneralProperties are looked up by display name throughout.
        /// </summary>
        readonly JobViewModel jobViewModel;

        /// <summary>
        /// Not readonly because EditPropertyControl_OnTapped reassigns it from BindingContext, and
        /// every handler after that uses the new instance.
        /// </summary>
        JobPropertiesViewModel jobPropertiesViewModel;
        /// <summary>
        /// The single section holding every row; AutoRefresh empties and refills it.
        /// </summary>
        TableSection _tableSection;

        public JobPropertiesPage(JobsViewModel jobsViewModel, JobPropertiesViewModel jobPropertiesViewModel)
        {
            // Any exception while building is caught and ignored, so fields assigned after the
            // failing step stay null.
            try
            {
                var tableView = new ExtendedTableView { Intent = TableIntent.Form, HasUnevenRows = true };
                var root = new TableRoot();

                _tableSection = new TableSection();

                root.Add(_tableSection);

                // TableRoot is a sequence of sections, so this adds _tableSection to the table's
                // own root; rows added to it later appear in the table.
                tableView.Root.Add(root);
                Content = tableView;

                BackgroundColor = Color.White;

                jobViewModel = jobsViewModel.SelectedJob;
                this.jobPropertiesViewModel = jobPropertiesViewModel;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clearing first lets AutoRefresh be called repeatedly without duplicating rows; the job
        /// name row is always added first and marked as required.
        /// </summary>
        public void AutoRefresh()
        {
            _tableSection.Clear();

            var jobProperty = new EditPropertyControl() { Label = ResourceTestFlowMobile.GENERAL_JOB, Text = jobPropertiesViewModel.JobName, TextMaxSize = 256, Placeholder = ResourceTestFlowMobile.PLACEHOLDER_REQUIRED, IsEntryEnable = true };
            // The binding path is resolved against the control's binding context, so editability
            // follows the view model's flag.
            jobProperty.SetBinding(EditPropertyControl.IsEnabledProperty, JobPropertiesViewModel.PropertyIsJobPropertyEditable);
            // Typing here writes JobName directly, without going through AllowedProperties.
            jobProperty.PropertyChanged += UpdateJobProperty;
            var jobPropertyCell = new Xamarin.Forms.ViewCell { View = jobProperty };

            _tableSection.Add(jobPropertyCell);

            SetPropertiesSection();
        }


        void UpdateJobProperty(object sender, PropertyChangedEventArgs e)
        {
            // Only Text changes are written back; other property notifications from the control
            // are ignored.
            if (e.PropertyName == nameof(EditPropertyControl.Text))
            {
                var editPropertyControl = (EditPropertyControl)sender;
                jobPropertiesViewModel.JobName = editPropertyControl.Text;
            }
        }

        /// <summary>
        /// Each allowed property key must equal some general property's DisplayName, or First
        /// throws. Hidden properties are skipped. The switch only chooses which view model value
        /// fills the row, and names outside these seven cases get no row. A visible "Job" entry
        /// adds a second job row after the one from AutoRefresh.
        /// </summary>
        void SetPropertiesSection()
        {
            foreach (var allowedProperty in jobPropertiesViewModel.AllowedProperties)
            {
                var generalProperty = jobViewModel.Job.GeneralProperties.First(gen => gen.DisplayName == allowedProperty.Key);
                if (generalProperty.Visible)
                {
                    var isPredefined = generalProperty.PredefinedValues.Any();
                    switch (generalProperty.DisplayName)
                    {
                        case "Job":
                            AddToTableSection(allowedProperty.Key, allowedProperty.Value, jobPropertiesViewModel.JobName, isPredefined, UpdateGeneralProperties);
                            break;
                        case "Company":
                            AddToTableSection(allowedProperty.Key, allowedProperty.Value, jobPropertiesViewModel.Company, isPredefined, UpdateGeneralProperties);
                            break;
                        case "Customer":
                            AddToTableSection(allowedProperty.Key, allowedProperty.Value, jobPropertiesViewModel.CustomerName, isPredefined, UpdateGeneralProperties);
                            break;
                        case "Operator A":
                            AddToTableSection(allowedProperty.Key, allowedProperty.Value, jobPropertiesViewModel.OperatorA, isPredefined, UpdateGeneralProperties);
                            break;
                        case "Operator B":
                            AddToTableSection(allowedProperty.Key, allowedProperty.Value, jobPropertiesViewModel.OperatorB, isPredefined, UpdateGeneralProperties);
                            break;
                        case "Location A":
                            AddToTableSection(allowedProperty.Key, allowedProperty.Value, jobPropertiesViewModel.LocationA, isPredefined, UpdateGeneralProperties);
                            break;
                        case "Location B":
                            AddToTableSection(allowedProperty.Key, allowedProperty.Value, jobPropertiesViewModel.LocationB, isPredefined, UpdateGeneralProperties);
                            break;
                    }
                }
            }

            // Custom Properties values       
            foreach (var customProperty in jobPropertiesViewModel.CustomProperties)
            {
                // The key serves as both display name and label. isGeneral is false, so the row
                // gets no editability binding. First throws if no general property carries the
                // key's name.
                AddToTableSection(customProperty.Key, customProperty.Key, customProperty.Value, jobViewModel.Job.GeneralProperties.First(item => item.DisplayName == customProperty.Key).PredefinedValues.Any(), UpdateCustomProperties, false);
            }

        }

        /// <summary>
        /// displayName is what a tap uses to find the general property; name becomes the label,
        /// which UpdateGeneralProperties and UpdateCustomProperties match against. Typing is
        /// disabled when predefined values exist, so a value is chosen through the modal page
        /// instead.
        /// </summary>
        void AddToTableSection(string displayName, string name, string value, bool isPredefined, PropertyChangedEventHandler updateProperties, bool isGeneral = true)
        {
            var jobProperty = new EditPropertyControl() { DisplayName = displayName, Label = name, Text = value, Placeholder = ResourceTestFlowMobile.PLACEHOLDER_OPTIONAL, IsEntryEnable = !isPredefined, TextMaxSize = 256 };

            // Operator rows are always disabled and never bound to the editable flag; custom rows
            // keep whatever enabled state the control has by default.
            if (name == "Operator A" || name == "Operator B")
            {
                jobProperty.IsEnabled = false;
            }
            else if (isGeneral)
            {
                jobProperty.SetBinding(EditPropertyControl.IsEnabledProperty, JobPropertiesViewModel.PropertyIsJobPropertyEditable);
            }

            // Both the entry tap and the gesture tap reach the same handler, and each passes the
            // control itself as sender.
            jobProperty.EntryControlTapped += EditPropertyControl_OnTapped;
            jobProperty.PropertyChanged += updateProperties;
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += EditPropertyControl_OnTapped;
            jobProperty.GestureRecognizers.Add(tapGestureRecognizer);
            var customEntryCell = new Xamarin.Forms.ViewCell { View = jobProperty };

            _tableSection.Add(customEntryCell);
        }

        void EditPropertyControl_OnTapped(object sender, EventArgs e)
        {
            var entry = (EditPropertyControl)sender;
            // The cast throws if BindingContext is not a JobPropertiesViewModel.
            jobPropertiesViewModel = (JobPropertiesViewModel) BindingContext;
            jobPropertiesViewModel.SelectedGeneralProperty =
                jobViewModel.Job.GeneralProperties.First(item => item.DisplayName == entry.DisplayName);
            
            // With predefined values, the current text is handed to the view model before the
            // modal page is pushed; otherwise the entry just receives focus for typing.
            if (jobPropertiesViewModel.SelectedGeneralProperty.PredefinedValues.Any())
            {
                jobPropertiesViewModel.CurrentPredefinedProperty = entry.Text;
                jobPropertiesViewModel.AppStates.PushModalPage(ModalPage.PredefinedValue);
            }
            else
            {
                entry.FocusEntry();
            }
        }

        void UpdateCustomProperties(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(EditPropertyControl.Text))
            {
                return;
            }
            
            // If no view model is bound, the edit is dropped.
            if (!(BindingContext is JobPropertiesViewModel viewModel))
            {
                return;
            }

            var editPropertyControl = (EditPropertyControl)sender;
            // Rows are matched by label, which for custom rows equals the key, and every matching
            // entry is updated.
            foreach (var customProperty in viewModel.CustomProperties)
            {
                if (customProperty.Key == editPropertyControl.Label)
                {
                    customProperty.Value = editPropertyControl.Text;
                }
            }          
        }

        void UpdateGeneralProperties(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(EditPropertyControl.Text))
            {
                return;
            }
            
            var editPropertyControl = (EditPropertyControl)sender;
            // Finds the allowed property whose Value equals the row label; First throws if none
            // matches. For example, a row labelled with the Value stored under key "Location A"
            // updates LocationA.
            var loggerDesc =
                jobPropertiesViewModel.AllowedProperties.First(s => s.Value == editPropertyControl.Label);
            // Only Job, Location A/B, Customer and Company are written back here. Operator text
            // changes through this handler are ignored.
            switch (loggerDesc.Key)
            {
                case "Job":
                    jobPropertiesViewModel.JobName = editPropertyControl.Text;
                    break;
                case "Location A":
                    jobPropertiesViewModel.LocationA = editPropertyControl.Text;
                    break;
                case "Location B":
                    jobPropertiesViewModel.LocationB = editPropertyControl.Text;
                    break;
                case "Customer":
                    jobPropertiesViewModel.CustomerName = editPropertyControl.Text;
                    break;
                case "Company":
                    jobPropertiesViewModel.Company = editPropertyControl.Text;
                    break;
            }
        }
    }
}
