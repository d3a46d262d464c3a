using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Rg.Plugins.Popup.Pages;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    /// <summary>
    /// Defines the <see cref="SyncConfirmationPopup" />.
    /// </summary>
    public partial class SyncConfirmationPopup : PopupPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncConfirmationPopup"/> class.
        /// </summary>
        /// <param name="viewModel">The viewModel<see cref="SyncConfirmationViewModel"/>.</param>
        public SyncConfirmationPopup(SyncConfirmationViewModel viewModel)
        {
            // Controls must be created before BindingContext is set, otherwise the XAML bindings
            // have nothing to attach to.
            this.InitializeComponent();
            this.BindingContext = viewModel;
        }

        /// <summary>
        /// The OnBackgroundClicked.
        /// </summary>
        /// <returns>The <see cref="bool"/>.</returns>
        protected override bool OnBackgroundClicked()
        {
            // A tap on the background never closes this popup; the technician must answer through
            // the bound controls to confirm or cancel the sync.
            return false;
        }
    }
}
