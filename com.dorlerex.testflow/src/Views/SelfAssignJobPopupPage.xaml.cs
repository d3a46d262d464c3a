/*
 * Popup page where the user assigns themselves to a job as operator A or B, based on a
 * SelfAssignJobViewModel set as its binding context. Each binding-context change calls Refresh,
 * which adjusts the layout to the view model's assignment state. Tapping the background or calling
 * GoBack both route to Close, which runs the view model's close command.
 */
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    public partial class SelfAssignJobPopupPage : PopupPage, IGoBackPage
    {
        public SelfAssignJobPopupPage()
        {
            InitializeComponent();
        }

        private void Refresh(SelfAssignJobViewModel selfAssignJobViewModel)
        {
            if (selfAssignJobViewModel == null)
            {
                return;
            }

            // Only A is taken: the remaining row is relabelled to offer slot B, the B row is
            // removed, and IsAssignedOperatorB is set true on the view model.
            if (selfAssignJobViewModel.IsAssignedOperatorA && !selfAssignJobViewModel.IsAssignedOperatorB)
            {
                LabelOperatorA.Text = string.Format(ResourceTestFlowMobile.GENERAL_LABEL_ASSIGN_ME_AS_OPERATOR, "B");
                LabelOperatorA.LineBreakMode = Xamarin.Forms.LineBreakMode.WordWrap;
                labelSelfAssignSubtitle.IsVisible = false;
                SwitchA.IsVisible = false;
                selfAssignJobViewModel.IsAssignedOperatorB = true;
                operatorAssignmentStack.Children.Remove(operatorBStack);
            }
            // The first block leaves both flags true, so this check and the next then fail, and
            // only one branch ever runs per call.
            if (!selfAssignJobViewModel.IsAssignedOperatorA && selfAssignJobViewModel.IsAssignedOperatorB)
            {
                LabelOperatorA.Text = string.Format(ResourceTestFlowMobile.GENERAL_LABEL_ASSIGN_ME_AS_OPERATOR, "A");
                LabelOperatorA.LineBreakMode = Xamarin.Forms.LineBreakMode.WordWrap;
                labelSelfAssignSubtitle.IsVisible = false;
                SwitchA.IsVisible = false;
                selfAssignJobViewModel.IsAssignedOperatorA = true;
                operatorAssignmentStack.Children.Remove(operatorBStack);
            }
            // With neither slot taken, switch A starts on; if both are already taken, the layout
            // is left unchanged.
            if (!selfAssignJobViewModel.IsAssignedOperatorA && !selfAssignJobViewModel.IsAssignedOperatorB)
            {
                SwitchA.IsToggled = true;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var viewModel = BindingContext as SelfAssignJobViewModel;
            Refresh(viewModel);
        }

        protected override bool OnBackgroundClicked()
        {
            Close();
            return base.OnBackgroundClicked();
        }

        public void GoBack()
        {
            Close();
        }

        private void Close()
        {
            var viewModel = BindingContext as SelfAssignJobViewModel;
            // If the binding context is null or another type, closing does nothing.
            viewModel?.CloseAssignCommand.Execute(null);
        }
    }
}
