/*
 * Lets the user pick a job template as a creation step, or pick none, and copies the chosen
 * template's values into the shared job properties model. The constructor builds the list from the
 * creation view model's templates, with a "no template" entry always first. It then restores the
 * last chosen template id, or selects that entry. A PropertyChanged handler on every entry keeps
 * at most one editable entry selected. Next loads the template's job and, on success or for "no
 * template", fills the properties model and moves to the CreateJob step; Cancel resets the
 * selection and closes the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Ralsanex.TestFlowMobile.SDK.Attributes;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    /// <summary>
    /// Template list view model.
    /// </summary>
    public class TemplateListViewModel : BaseCreationViewModel
    {
        /// <summary>
        /// Row height used to size the view; Height is this value times the number of entries.
        /// </summary>
        private const double ITEM_HEIGHT = 44;

        /// <summary>
        /// Template list property.
        /// </summary>
        public const string PROPERTY_TEMPLATE_LIST = "TemplateList";

        /// <summary>
        /// Height property.
        /// </summary>
        public const string PROPERTY_HEIGHT = "Height";

        private readonly ApplicationStates appStates;

        private readonly BaseJobTestCreationViewModel baseJobTestCreationViewModel;

        private readonly JobsViewModel jobsViewModel;

        private readonly JobPropertiesModel jobPropertiesModel;

        private readonly TestFlowDialogService dialogService;

        /// <summary>
        /// Full backing list; the TemplateList getter hands out only a capped copy, while selection
        /// logic works on this field.
        /// </summary>
        private List<TemplateViewModel> templateList;
        
        /// <summary>
        /// Height of the view.
        /// </summary>
        [JsonController(JsonPropertyValueType.Number)]
        public double Height { get; set; }

        /// <summary>
        /// Template list.
        /// </summary>
        public List<TemplateViewModel> TemplateList
        {
            // Returns a new list of at most the first 100 entries, so changes to the returned list
            // do not reach the backing field, but changes to the entries themselves do.
            get => templateList.Take(100).ToList();
            set => templateList = value;
        }

        /// <summary>
        /// Selected template.
        /// </summary>
        public TemplateViewModel SelectedTemplate { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateListViewModel"/> class.
        /// </summary>
        /// <param name="jobPropertiesModel">Job properties model instance.</param>
        /// <param name="appStates">The <see cref="ApplicationStates"/> instance.</param>
        /// <param name="baseJobTestCreationViewModel">The <see cref="BaseJobTestCreationViewModel"/> instance.</param>
        /// <param name="jobsViewModel">Jobs view model.</param>
        /// <param name="testFlowDialogService">Test flow dialog service.</param>
        public TemplateListViewModel(
            JobPropertiesModel jobPropertiesModel,
            ApplicationStates appStates,
            BaseJobTestCreationViewModel baseJobTestCreationViewModel,
            JobsViewModel jobsViewModel,
            TestFlowDialogService testFlowDialogService) 
        {
            this.appStates = appStates;
            this.baseJobTestCreationViewModel = baseJobTestCreationViewModel;
            this.jobsViewModel = jobsViewModel;
            this.jobPropertiesModel = jobPropertiesModel;
            dialogService = testFlowDialogService;

            // The list must exist before InitializeSelection runs, because both selection paths
            // search it.
            templateList = PopulateTemplateList();
            InitializeSelection();

            // The count includes the "no template" entry, so three server templates give 4 * 44 =
            // 176.
            Height = templateList.Count * ITEM_HEIGHT;
        }

        private void InitializeSelection()
        {
            // A template id left in the properties model from an earlier pass through this step is
            // restored. Otherwise the "no template" entry is chosen.
            if (jobPropertiesModel.SelectedTemplateId != Guid.Empty)
            {
                SetSelectedTemplate();
                return;
            }

            SetDefaultTemplate();
        }

        private void SetSelectedTemplate()
        {
            if (templateList.Any())
            {
                // Falls back to the default when no entry has a matching JobGuid; the list always
                // holds the "no template" entry, so Any is true here.
                var selectedTemplate = templateList.FirstOrDefault(template => template.JobGuid == jobPropertiesModel.SelectedTemplateId);
                if (selectedTemplate != null)
                {
                    selectedTemplate.IsSelected = true;
                }
                else
                {
                    SetDefaultTemplate();
                }
            }
        }

        /// <summary>
        /// Only IsSelected changes matter; other property notifications are ignored.
        /// </summary>
        private void TemplateViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TemplateViewModel.PropertyIsSelected)
            {
                RefreshTemplateSelection(sender as TemplateViewModel);
            }
        }

        // Keeps a single selected template in the list
        private void RefreshTemplateSelection(TemplateViewModel templateViewModel)
        {
            // Deselection needs no work: clearing an entry never forces another one on.
            if (templateViewModel.IsSelected)
            {
                foreach (var template in templateList)
                {
                    // The sender's handler is detached around each assignment, so writing the
                    // sender's own IsSelected cannot re-enter this method. Clearing other entries
                    // raises their events, but the method returns at once for an entry that is now
                    // deselected.
                    templateViewModel.PropertyChanged -= TemplateViewModel_PropertyChanged;

                    if (template.JobGuid == templateViewModel.JobGuid)
                    {
                        template.IsSelected = templateViewModel.IsSelected;
                    }
                    else if (template.IsEditable)
                    {
                        // Entries with IsEditable false keep their state, so they may remain
                        // selected alongside the new choice.
                        template.IsSelected = false;
                    }
               
                    templateViewModel.PropertyChanged += TemplateViewModel_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Each template must carry all six general properties by these display names, because
        /// First throws InvalidOperationException when one is missing.
        /// </summary>
        private List<TemplateViewModel> PopulateTemplateList()
        {
            var templateViewModels = new List<TemplateViewModel>();
            var templates = baseJobTestCreationViewModel.TemplateList;

            var noTemplate = new TemplateViewModel()
            {
                TemplateName = ResourceTestFlowMobile.NO_TEMPLATE,
                JobName = string.Empty,
                IsEditable = true,
                Company = string.Empty,
                OperatorA = string.Empty,
                OperatorB = string.Empty,
                Customer = string.Empty,
                JobGuid = Guid.Empty
            };

            foreach (var template in templates)
            {
                var templateViewModel = new TemplateViewModel
                {
                    TemplateName = template.JobName,
                    JobName = template.JobName,
                    IsEditable = true,
                    Company = template.GeneralProperties.First(key => key.DisplayName == "Company").Value,
                    OperatorA = template.GeneralProperties.First(key => key.DisplayName == "Operator A").Value,
                    OperatorB = template.GeneralProperties.First(key => key.DisplayName == "Operator B").Value,
                    Customer = template.GeneralProperties.First(key => key.DisplayName == "Customer").Value,
                    LocationA = template.GeneralProperties.First(key => key.DisplayName == "Location A").Value,
                    LocationB = template.GeneralProperties.First(key => key.DisplayName == "Location B").Value,
                    JobGuid = template.JobId
                };

                templateViewModels.Add(templateViewModel);
            }

            // Templates are sorted by name with the default string comparer before the "no
            // template" entry is added, so that entry is not moved by the sort.
            templateViewModels = templateViewModels.OrderBy(template => template.TemplateName).ToList();

            // Placing it at index 0 keeps "no template" first whatever the template names are.
            templateViewModels.Insert(0, noTemplate);

            foreach (var template in templateViewModels)
            {
                // Handlers are attached only after the list is complete, so setting values in the
                // initializers above raises no selection logic.
                template.PropertyChanged += TemplateViewModel_PropertyChanged;
            }

            return templateViewModels;
        }

        /// <summary>
        /// Resets all the selected templates to their default value.
        /// </summary>
        public void ResetTestTypes()
        {
            // Leaves every entry unselected, including "no template", until something is selected
            // again.
            templateList.ForEach(item =>
            {
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                }
            });
        }
        
        /// <inheritdoc />
        protected override void Next()
        {
            // Null if nothing is selected, in which case nothing happens.
            SelectedTemplate = templateList.FirstOrDefault(testType => testType.IsSelected);
            if (SelectedTemplate == null)
            {
                return;
            }

            // Loading also makes the loaded job the jobs view model's SelectedJob, which
            // UpdateJobPropertiesModel later reads for custom properties.
            var job = LoadJob();
            
            // A missing job is accepted only for the "no template" entry. For a real template it
            // means the job could not be loaded, so the dialog is shown and the step does not
            // advance.
            if (job != null || (job == null && SelectedTemplate.TemplateName == ResourceTestFlowMobile.NO_TEMPLATE))
            {
                UpdateJobPropertiesModel();
                // The properties model is filled before the step changes, so the next step sees
                // the template's values.
                baseJobTestCreationViewModel.CurrentJobTestCreationView = JobTestCreationSteps.CreateJob;
            }
            else
            {
                // The selection and step stay unchanged, and the user can pick another template.
                dialogService.ShowDialog(DialogMessage.TemplateDeletedFromServer);
            }
        }

        private void UpdateJobPropertiesModel()
        {
            jobPropertiesModel.Company = SelectedTemplate.Company;
            jobPropertiesModel.Job = string.Empty;
            jobPropertiesModel.Customer = SelectedTemplate.Customer;
            jobPropertiesModel.OperatorA = SelectedTemplate.OperatorA;
            jobPropertiesModel.OperatorB = SelectedTemplate.OperatorB;
            jobPropertiesModel.LocationA = SelectedTemplate.LocationA;
            jobPropertiesModel.LocationB = SelectedTemplate.LocationB;
            jobPropertiesModel.SelectedTemplateId = SelectedTemplate.JobGuid;

            // When no job was loaded, the custom properties already in the model are left as they
            // are.
            if (jobsViewModel.SelectedJob != null)
            {
                jobPropertiesModel.CustomProperties = SetCustomProperties(jobsViewModel.SelectedJob);
            }
        }

        /// <summary>
        /// Builds a new list of key/value models from the selected job's custom properties, in
        /// their original order.
        /// </summary>
        private List<CustomPropertyModel> SetCustomProperties(JobViewModel selectedJob)
        {
            var customProperties = new List<CustomPropertyModel>();

            foreach (var customProperty in selectedJob.Model.CustomProperties)
            {
                var customPropertyModel = new CustomPropertyModel
                {
                    Key = customProperty.Key,
                    Value = customProperty.Value
                };

                customProperties.Add(customPropertyModel);
            }

            return customProperties;
        }

        /// <summary>
        /// Load the job of the template.
        /// </summary>
        /// <returns>The job view model.</returns>
        protected JobViewModel LoadJob()
        {
            // The progress indicator covers both selecting and loading the job, and DisposeAndWait
            // runs before the using block disposes the handler.
            using (var progressHandler = dialogService.DisplayProgress(ResourceTestFlowMobile.GENERAL_LOADING))
            {
                jobsViewModel.SetSelectedJob(SelectedTemplate.JobGuid);
                jobsViewModel.LoadSelectedJob();
                progressHandler.DisposeAndWait();
            }

            // Read after the load, so null means the jobs view model holds no job for this
            // template's id.
            return jobsViewModel.SelectedJob;
        }
        
        /// <inheritdoc />
        protected override void Cancel()
        {
            // Selecting the "no template" entry goes through the selection handler, which clears
            // the other editable entries.
            SetDefaultTemplate();
            // Clearing the id stops InitializeSelection from restoring this choice the next time
            // the step is built.
            jobPropertiesModel.SelectedTemplateId = Guid.Empty;
            baseJobTestCreationViewModel.CurrentJobTestCreationView = JobTestCreationSteps.TemplateSelection;
            // The step is reset to template selection before the modal page is popped, so a later
            // visit starts at this step.
            appStates.PopModalPage();
        }

        private void SetDefaultTemplate()
        {
            // First cannot fail here, because PopulateTemplateList always inserts an entry with
            // this name.
            templateList.First(testType => testType.TemplateName == ResourceTestFlowMobile.NO_TEMPLATE).IsSelected = true;
        }
    }
}
