/*
 * Hosts a JobCreationPage inside the modal job-creation frame, wiring its Next and Cancel bar
 * buttons to a bound JobCreationViewModel's commands and rebuilding the page's property rows
 * whenever the modal appears or the view model raises UpdatedPreDefined.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralsanex.TestFlowNG.ViewModels.Create;

using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNGMobile.App.Views.Create
{
  public class JobCreationModalPage : ModalJobCreationBasePage
  {
    private readonly JobCreationPage page;

    public JobCreationModalPage(JobCreationPage page) :
    base(page, ResourceTestFlowMobile.CREATE_NEW_JOB_SECOND_STEP)
    {
      this.page = page;

      // Rebuilds the rows once at construction; OnAppearing and the UpdatedPreDefined handler
      // repeat this so the rows reflect the current model values.
      page.AutoRefresh();

      // Set the app bar's components
      RightButton.Text = ResourceTestFlowMobile.GENERAL_NEXT;

      // iOS gets a text Cancel button and Android an icon; other platforms leave the left button
      // unset.
      if (Device.RuntimePlatform == Device.iOS)
      {
        LeftButton.Text = ResourceTestFlowMobile.GENERAL_CANCEL;
      }
      else if (Device.RuntimePlatform == Device.Android)
      {
        LeftButton.Image = "ic_tfm_createjob_cancel.png";
      }
    }

    public override bool CanGoBack()
    {
      return true;
    }

    /// <summary>
    /// Back navigation runs the same command as the left button, which is only assigned once a
    /// JobCreationViewModel is bound.
    /// </summary>
    public override void GoBack()
    {
      if (LeftButton.Command != null)
      {
        LeftButton.Command.Execute(null);
      }
    }

    protected override void OnBindingContextChanged()
    {
      base.OnBindingContextChanged();

      // Bind the left and right buttons 
      var viewModel = BindingContext as JobCreationViewModel;

      if (viewModel != null)
      {
        RightButton.Command = viewModel.NextCommand;
        LeftButton.Command = viewModel.CancelCommand;
      }

      if (viewModel != null)
      {
        viewModel.PropertyChanged += ViewModel_PropertyChanged;
      }
    }

    private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "UpdatedPreDefined")
      {
        page.AutoRefresh();
      }
    }

    protected override void OnAppearing()
    {
      page.AutoRefresh();
      base.OnAppearing();
    }
  }
}
