/*
 * Code-behind for a XAML view that turns a tapped list entry into a selection change on the view
 * model set as its binding context.
 */
using Ralsanex.Fip.ViewModels.ViewModels.TestConfigurations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FipMobile.Ui.TestConfiguration
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AnalysisConfigurationPickerChoice : ContentView
	{
		public AnalysisConfigurationPickerChoice()
		{
			InitializeComponent();
		}

		private void ListViewOnItemTapped(object sender, ItemTappedEventArgs e)
		{
			// Taps are ignored unless the binding context is an item view model and the tapped
			// entry is a choice view model.
			if (BindingContext is AnalysisConfigurationItemViewModel viewModel == false)
				return;
			if (e.Item is AnalysisConfigurationItemChoiceViewModel choice == false)
				return;
			// The selection is passed by the choice's name, not by the choice object.
			viewModel.ChangeSelection(choice.Name);
		}
	}
}
