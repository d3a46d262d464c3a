/*
 * Shows a job's pass, fail, unknown and remaining test counts in a popup, read from a
 * JobStatusViewModel whenever the binding context changes. Closing, by a background tap or back
 * navigation, runs that view model's close command.
 */
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IdentifierCountPopup : PopupPage , IGoBackPage
    {
        public IdentifierCountPopup()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Any other binding context leaves the labels unchanged.
            if ((BindingContext is Ralsanex.TestFlowNG.ViewModels.Jobs.JobStatusViewModel vmJobs))
            {
                Refresh(vmJobs.PassCount, vmJobs.FailCount, vmJobs.UnkownCount, vmJobs.RemaingTestCount);
            }
        }

        private void Refresh(int pass, int fail, int unknown , int notDone)
        {
            passCount.Text = pass.ToString();
            failCount.Text = fail.ToString();
            unknownCount.Text = unknown.ToString();
            notDoneCount.Text = notDone.ToString();

            // Only a count of exactly zero hides the unknown row.
            if (unknown == 0)
            {
                unknownStackLayout.IsVisible = false;
            }

            CloseWhenBackgroundIsClicked = true;
            passLabel.Text = ResourceTestFlowMobile.PASS_TEST;
            failLabel.Text = ResourceTestFlowMobile.FAIL_TEST;
            unknownLabel.Text = ResourceTestFlowMobile.UNKNOWN_TEST;
            notDoneLabel.Text = ResourceTestFlowMobile.REMAINING_COUNT;
        }

        protected override bool OnBackgroundClicked()
        {
            // The close command runs before the base handler, whose result is returned.
            Close();
            return base.OnBackgroundClicked();
        }

        public void GoBack()
        {
            Close();
        }

        /// <summary>
        /// Does nothing unless the binding context is a JobStatusViewModel; it only executes the
        /// command and does not remove the popup itself.
        /// </summary>
        private void Close()
        {
            if (BindingContext is Ralsanex.TestFlowNG.ViewModels.Jobs.JobStatusViewModel vmJobs)
            {
                vmJobs.CloseStatusCommand.Execute(null);
            }
        }
    }
}
