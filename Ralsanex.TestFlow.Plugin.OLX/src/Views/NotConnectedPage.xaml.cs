/*
 * Builds a page bound to a caller-supplied detector view model, with the navigation back button
 * hidden.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotConnectedPage : ContentPage
    {
        public NotConnectedPage (DetectorViewModel detectorViewModel)
		{
			InitializeComponent ();

            // The page's XAML bindings resolve against this shared view model.
            BindingContext = detectorViewModel;
            NavigationPage.SetHasBackButton(this, false);
        }
	}
}
