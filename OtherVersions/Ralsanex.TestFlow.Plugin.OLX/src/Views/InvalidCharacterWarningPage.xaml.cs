/*
 * Shows a popup page bound to the given view model that the hardware back button cannot close.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Rg.Plugins.Popup.Pages;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
	public sealed partial class InvalidCharacterWarningPage : PopupPage
	{
        public InvalidCharacterWarningPage(InvalidCharacterWarningViewModel viewModel)
        {
            InitializeComponent();
            this.BindingContext = viewModel;
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the popup stays open.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
