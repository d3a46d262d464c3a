/*
 * Closes the predefined-value modal page, first calling UpdateCurrentJobProperties on the view
 * model given to Initialize, if there is one.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
  public class CloseJobPreDefinedValueCommand : CloseModalPageCommand
  {
    private JobPropertiesPredefinedViewModel jobPropertiesPredefinedViewModel;
    
    public CloseJobPreDefinedValueCommand(ApplicationStates appStates)
      : base(appStates, ApplicationStates.ModalPage.PredefinedValue)
    {
    }
    
    public void Initialize(JobPropertiesPredefinedViewModel predefinedListValueViewModel)
    {
      this.jobPropertiesPredefinedViewModel = predefinedListValueViewModel;
    }

    protected override void ExecuteInternal(object parameter)
    {
      // Without Initialize the command still closes the page and only skips the property update.
      if (this.jobPropertiesPredefinedViewModel != null)
      {
        this.jobPropertiesPredefinedViewModel.UpdateCurrentJobProperties();
      }

      base.ExecuteInternal(parameter);
    }
  }
}
