/*
 * Shows an analysis configuration item as a tappable view: tapping an enabled item opens a modal
 * page of the item's choices, and the modal's close command writes the selected choice's name back
 * to the item before closing.
 */
using System;
using System.Linq;
using FipMobile.Commands;
using FipMobile.Ui.Pages;
using Ralsanex.Fip.ViewModels.ViewModels.TestConfigurations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FipMobile.Ui.TestConfiguration
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AnalysisConfigurationPicker : ContentView
	{
		public AnalysisConfigurationPicker()
		{
			InitializeComponent ();
		}

		private void TapGestureRecognizerOnTapped(object sender, EventArgs e)
		{
			var bindingContext = BindingContext as AnalysisConfigurationItem;

            // Nothing opens when the view isn't bound to an AnalysisConfigurationItem or when the
            // item is disabled.
            if (bindingContext == null || !bindingContext.Enabled)
                return;

		    var choicePicker = new AnalysisConfigurationPickerChoice();
            var viewModel = bindingContext.GetViewModel();
            var page = new ContentPage
            {
                Content = choicePicker,
                BindingContext = viewModel,
                Title = viewModel.Title,
                Padding = 5
            };

            // The push isn't awaited, so the handler returns without waiting for the modal to
            // appear.
            Navigation.PushModalAsync(new SimpleModalPage(page, bindingContext,viewModel));

		}

	    private class SimpleModalPage : ModalPage
		{
            public SimpleModalPage(Page page, AnalysisConfigurationItem item, AnalysisConfigurationItemViewModel viewModel) : base(new SimpleCloseAndSaveCmd(page, item, viewModel), page)
            {
                page.BindingContext = viewModel;
		    }
		}

	    private class SimpleCloseAndSaveCmd : SimpleCloseCmd
		{
            private readonly AnalysisConfigurationItem _item;
            private readonly AnalysisConfigurationItemViewModel _viewModel;

            public SimpleCloseAndSaveCmd(Page page, AnalysisConfigurationItem item, AnalysisConfigurationItemViewModel viewModel) : base(page)
		    {
		        _item = item;
		        _viewModel = viewModel;
		    }

		    public override void Execute(object parameter)
		    {
                // First throws if no choice is Selected, so the base close never runs and the page
                // stays open; if several are selected, the earliest in Choices wins.
                _item.Value = _viewModel.Choices.First(x => x.Selected).Name;
                base.Execute(parameter);
		    }
		}
	}
}
