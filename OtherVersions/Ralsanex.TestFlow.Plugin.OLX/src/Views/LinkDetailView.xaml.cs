/*
 * Builds a Xamarin.Forms view from compiled XAML and binds it to a LinkDetailsPageViewModel
 * obtained from the IoC container.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkDetailView : ContentView
    {
        public LinkDetailView()
        {
            LinkDetailsPageViewModel linkDetailsPageViewModel = Factory.IocInstance.Get<LinkDetailsPageViewModel>();
            InitializeComponent();
            // Set after InitializeComponent, so the bindings declared in the XAML resolve against
            // this view model.
            BindingContext = linkDetailsPageViewModel;
        }
    }
}
