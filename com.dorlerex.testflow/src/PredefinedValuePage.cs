/*
 * Modal page that hosts a JobPropertiesPredefinedPage, titled with the selected general property's
 * DisplayName. Back navigation is always allowed and runs the view model's CloseCommand.
 */
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App
{
    public class PredefinedValuePage : ModalPageBase
    {
        public PredefinedValuePage(JobPropertiesPredefinedPage page, JobPropertiesViewModel jobPropertiesViewModel) :
            base(page, jobPropertiesViewModel.SelectedGeneralProperty.DisplayName, true,
                CustomNavigationPage.AlternateBarColor, Color.White, Color.FromHex("#f2f2f7")) {}

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var vm = (BindingContext as JobPropertiesPredefinedViewModel);
            // The command is refreshed on each context change; when the context is not a
            // JobPropertiesPredefinedViewModel it becomes null and GoBack does nothing.
            CloseCommand = vm?.CloseCommand;
        }

        public override bool CanGoBack()
        {
            return true;
        }

        public override void GoBack()
        {
            CloseCommand?.Execute(null);
        }
    }
}
