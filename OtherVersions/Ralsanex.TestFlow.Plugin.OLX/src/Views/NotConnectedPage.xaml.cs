/*
 * Xamarin.Forms page bound to a caller-supplied detector view model, with the navigation back
 * button hidden.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotConnectedPage : ContentPage
    {
        public NotConnectedPage(DetectorViewModel detectorViewModel)
        {
            InitializeComponent();

            // XAML bindings on this page resolve against the passed-in instance.
            this.BindingContext = detectorViewModel;
            NavigationPage.SetHasBackButton(this, false);
        }
    }
}
