using Rg.Plugins.Popup.Pages;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    /// <summary>
    /// Defines the <see cref="SyncStartedPopup" />.Interaction logic for SyncStartedPopup.xaml.
    /// </summary>
    public partial class SyncStartedPopup : PopupPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncStartedPopup"/> class.
        /// </summary>
        public SyncStartedPopup()
        {
            // InitializeComponent runs before the view model is resolved, so the XAML tree exists
            // before any bindings are applied.
            this.InitializeComponent();

            var viewModel = Factory.IocInstance.Get<ViewModels.SyncStartedViewModel>();
            this.BindingContext = viewModel;
        }

        /// <summary>
        /// The OnBackgroundClicked.
        /// </summary>
        /// <returns>The <see cref="bool"/>.</returns>
        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the technician taps outside it, so the
            // sync-started notice cannot be dismissed that way.
            return false;
        }
    }
}
