/*
 * Shows a popup page bound to a caller-supplied ForgetWifiViewModel that the hardware back button
 * cannot dismiss.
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
            // Set after InitializeComponent, so the XAML-declared bindings resolve against this
            // view model.
            BindingContext = viewModel;
        }

        /// <summary>
        /// Returning true marks the press as handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //Disable back button to prevent popup disappear
            return true;
        }
        
    }
}
