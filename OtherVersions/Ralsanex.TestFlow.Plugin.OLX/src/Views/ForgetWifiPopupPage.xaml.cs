/*
 * Popup page that shows the ForgetWifiViewModel it is given through XAML bindings and ignores the
 * hardware back button.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ForgetWifiPopupPage : PopupPage
  {
    public ForgetWifiPopupPage(ForgetWifiViewModel viewModel)
    {
      InitializeComponent();
      BindingContext = viewModel;
    }

    protected override bool OnBackButtonPressed()
    {
      // Returning true marks the back press as handled, so the popup stays open.
      return true;
    }
  }
}
