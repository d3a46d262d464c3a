/*
 * View whose XAML is compiled at build time and binds to a SyncOnJobViewModel from the IoC
 * container.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncView : ContentView
    {
        public SyncView()
        {
            // The view model is resolved before InitializeComponent, so a resolution failure
            // surfaces before any XAML loads.
            var vm = Factory.IocInstance.Get<SyncOnJobViewModel>();

            InitializeComponent();

            BindingContext = vm;
        }
	}
}
