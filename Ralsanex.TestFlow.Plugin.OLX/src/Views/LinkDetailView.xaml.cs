/*
 * Resolves a LinkDetailsPageViewModel from the IoC container, builds the XAML layout, then makes
 * that view model the binding source for the layout.
 */
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkDetailView : ContentView
    {

        public LinkDetailView()
        {
            // The container lookup runs before InitializeComponent, so the view model exists
            // before any XAML element is created.
            LinkDetailsPageViewModel linkDetailsPageViewModel = Factory.IocInstance.Get<LinkDetailsPageViewModel>();
            InitializeComponent();
            BindingContext = linkDetailsPageViewModel;
        }
    }
}
