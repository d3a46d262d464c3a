namespace Ralsanex.TestFlowNG.ViewModels.Create
{
  using System.Collections.Generic;
  using System.Windows.Input;
  using Ralsanex.Mvvm;
  using Ralsanex.TestFlow.JobManager.Definitions;
  using Ralsanex.TestFlowNG.ViewModels.Dialog;
  using Ralsanex.TestFlowNG.ViewModels.Jobs;
  using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;

  /// <summary>
  /// Collects the job properties for the first creation step and moves the shared creation flow to
  /// the predefined list, the test step, or back out.
  /// </summary>
  public class JobCreationViewModel : BaseCreationViewModel
  {
    private const int MINIMUM_LENGTH = 1;
    private readonly JobPropertiesModel jobPropertiesModel;
    private readonly TestFlowDialogService dialogService;
    private readonly BaseJobTestCreationViewModel baseJobTestCreationViewModel;
    private readonly TestCreationModel testCreationModel;
    private readonly ApplicationStates appStates;
    private readonly JobViewModel jobViewModel;
    /// <summary>
    /// Keeping it static because any predefined example list will be loaded
    /// from this viewmodel only. And for testing of the selection purpose
    /// a key away from the object is requried but this key must be same
    /// for both the places i.e. In the predefined example list, only one item
    /// need to be marked as selelected and in Job creation page, the property 
    /// name need to be shown as a selection.
    /// </summary>
    private static IGeneralProperty selectedGeneralProperty;
    /// <summary>
    /// Keeping it static because any predefined example list will be loaded
    /// from this viewmodel only.
    /// </summary>
    private static string currentPredefinedProperty;

    public ICommand PredefinedListCommand { get; protected set; }

    public JobCreationViewModel(
      JobPropertiesModel jobPropertiesModel,
      TestFlowDialogService dialogService,
      BaseJobTestCreationViewModel baseJobTestCreationViewModel,
      TestCreationModel testCreationModel,
      ApplicationStates applicationStates,
      JobsViewModel jobsViewModel)
    {
      // The view model only forwards to these shared objects, so edits here change the same state
      // other creation steps read.
      this.jobPropertiesModel = jobPropertiesModel;
      this.dialogService = dialogService;
      this.baseJobTestCreationViewModel = baseJobTestCreationViewModel;
      this.testCreationModel = testCreationModel;
      this.appStates = applicationStates;
      // Captured once at construction; a later change of the selected job is not seen by this
      // instance.
      this.jobViewModel = jobsViewModel.SelectedJob;
      this.PredefinedListCommand = new DelegateCommand(this.GoToPredefinedSelection);
    }

    public ApplicationStates AppStates
    {
      get { return this.appStates; }
    }

    /// <summary>
    /// Setters trim before storing, so a null assigned from the view throws rather than clearing
    /// the field.
    /// </summary>
    public string Job
    {
      get { return this.jobPropertiesModel.Job; }
      set { this.jobPropertiesModel.Job = value.Trim(); }
    }

    public string CurrentPredefinedProperty
    {
      get { return currentPredefinedProperty; }
      set { currentPredefinedProperty = value; }
    }

    public string Company
    {
      get { return this.jobPropertiesModel.Company; }
      set { this.jobPropertiesModel.Company = value.Trim(); }
    }

    public string Customer
    {
      get { return this.jobPropertiesModel.Customer; }
      set { this.jobPropertiesModel.Customer = value.Trim(); }
    }

    public string LocationA
    {
      get { return this.jobPropertiesModel.LocationA; }
      set { this.jobPropertiesModel.LocationA = value.Trim(); }
    }

    public string LocationB
    {
      get { return this.jobPropertiesModel.LocationB; }
      set { this.jobPropertiesModel.LocationB = value.Trim(); }
    }

    public JobViewModel JobViewModel
    {
      get { return this.jobViewModel; }
    }

    public IGeneralProperty SelectedGeneralProperty
    {
      get { return selectedGeneralProperty; }
      set { selectedGeneralProperty = value; }
    }

    /// <summary>
    /// Clears the entered properties first, so neither the template step nor a reopened page sees
    /// the abandoned values.
    /// </summary>
    protected override void Cancel()
    {
      this.jobPropertiesModel.ResetJobProperties();
      this.testCreationModel.RefreshTestIdentifierList();
      // With templates the flow returns to the template choice; without them the modal page is
      // closed and the next open starts at the job step.
      if (this.baseJobTestCreationViewModel.IsTemplateAvailable)
        this.baseJobTestCreationViewModel.CurrentJobTestCreationView = JobTestCreationSteps.None;
      else
      {
        this.baseJobTestCreationViewModel.CurrentJobTestCreationView = JobTestCreationSteps.CreateJob;
        this.appStates.PopModalPage();
      }
    }

    protected void GoToPredefinedSelection()
    {
      this.baseJobTestCreationViewModel.CurrentJobTestCreationView = JobTestCreationSteps.PredefinedSelection;
    }

    public List<Ralsanex.TestFlowNGMobile.BusinessLogic.Models.CustomPropertyModel> CustomProperties
    {
      get { return this.jobPropertiesModel.CustomProperties; }
      set { this.jobPropertiesModel.CustomProperties = value; }
    }

    /// <summary>
    /// A name of only spaces counts as empty, because it is trimmed before the length check.
    /// </summary>
    protected override void Next()
    {
      if (string.IsNullOrEmpty(this.jobPropertiesModel.Job) || this.jobPropertiesModel.Job.Trim().Length < MINIMUM_LENGTH)
      {
        this.dialogService.ShowDialog(DialogMessage.JobNameRequired);
      }
      else
      {
        this.baseJobTestCreationViewModel.CurrentJobTestCreationView = JobTestCreationSteps.TestLink;
      }
    }
  }
}
