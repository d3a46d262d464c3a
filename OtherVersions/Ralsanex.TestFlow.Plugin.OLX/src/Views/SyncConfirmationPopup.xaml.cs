/*
 * Shows a confirmation popup bound to the supplied view model, and keeps it open when the
 * background around it is tapped.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    public partial class SyncConfirmationPopup : PopupPage
    {
        public SyncConfirmationPopup(SyncConfirmationViewModel viewModel)
        {
            InitializeComponent();
            // Set after the XAML controls exist, so their bindings resolve against this view
            // model.
            BindingContext = viewModel;
        }

        // A tap on the grey background does not close the popup
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

    }
}
