/*
 * Shows the verdict choices held by the bound view model as a list and turns a tapped choice into
 * a test verdict. The binding context must be an AssignVerdictViewModel; until it is, taps and
 * close requests do nothing. A tap updates the selection, runs the verdict command with the mapped
 * verdict, then closes through the view model, as background taps and back navigation also do.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
	public partial class AssignVerdictPopupPage : PopupPage, IGoBackPage
	{
        private AssignVerdictViewModel _viewModel;

		public AssignVerdictPopupPage()
		{
			InitializeComponent();
		}

        protected override bool OnBackgroundClicked()
        {
            Close();
            // The view model is closed before the base result is returned.
            return base.OnBackgroundClicked();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Any other binding context leaves _viewModel null, so later taps and closes are
            // ignored.
            _viewModel = BindingContext as AssignVerdictViewModel;
            if (_viewModel == null)
            {
                return;
            }
            listView.ItemsSource = _viewModel.PickerChoice.Choices;

            //set the height property as the sum of height of each cell in the ListView
            listView.HeightRequest = 45 * (_viewModel.PickerChoice.Choices.Count);
        }

        void ListViewOnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (_viewModel == null)
            {
                return;
            }

            var item = e.Item as PickerChoiceItemViewModel;
            if (item == null)
            {
                return;
            }
            // The selection is updated before the command runs.
            _viewModel.PickerChoice.ChangeSelection(item.Name);
            _viewModel.TaskVerdictCommand.Execute(ConverAsTestVerdict(item.Name));

            _viewModel.Close();
        }

        /// <summary>
        /// A name equal to FAIL_TEST gives Failed, and any name matching none of the three resource
        /// strings gives None.
        /// </summary>
        private TestVerdict ConverAsTestVerdict(string verdict)
        {
            if (verdict == ResourceTestFlowMobile.PASS_TEST)
                return TestVerdict.Passed;
            if (verdict == ResourceTestFlowMobile.FAIL_TEST)
                return TestVerdict.Failed;
            if (verdict == ResourceTestFlowMobile.GENERAL_DONE)
                return TestVerdict.ToBeVerified;

            return TestVerdict.None;
        }


        public void GoBack()
        {
            Close();
        }


        private void Close()
        {
            if (_viewModel != null)
            {
                _viewModel.Close();
            }
        }
	}
}
