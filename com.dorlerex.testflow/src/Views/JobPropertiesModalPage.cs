/*
 * Modal page that wraps a JobPropertiesPage under a fixed title and colors. It refreshes the inner
 * page when created and again each time the modal appears. Leaving the page is decided by the
 * bound JobPropertiesViewModel: going back is allowed only when UpdateJob returns true. GoBack
 * runs the view model's CloseCommand.
 */
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    public class JobPropertiesModalPage : ModalPageBase
    {
        private JobPropertiesPage page;

        public JobPropertiesModalPage(JobPropertiesPage page) 
            : base(page,
                   ResourceTestFlowMobile.DORLEREX_JOBPROPERTIES_TITLE,
                   true,
                   CustomNavigationPage.AlternateBarColor,
                   Color.White,
                   Color.FromHex("#f2f2f7"))
        {
            this.page = page;
            page.AutoRefresh();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var viewModel = base.BindingContext as JobPropertiesViewModel;
            // CloseCommand is read again on every context change. A context that is not a
            // JobPropertiesViewModel sets it to null, so GoBack then does nothing.
            CloseCommand = viewModel?.CloseCommand;
        }

        public override bool CanGoBack()
        {
            var viewModel = base.BindingContext as JobPropertiesViewModel;
            if (viewModel is null)
            {
                return true;
            }

            // UpdateJob is called on every check, and its result is the answer.
            return viewModel.UpdateJob();
        }

        public override void GoBack()
        {
            if (CloseCommand != null)
            {
                CloseCommand.Execute(null);
            }
        }

        protected override void OnAppearing()
        {
            // Refreshes again whenever the page reappears, in addition to the refresh done in the
            // constructor.
            page.AutoRefresh();
        }
    }
}
