/*
 * Code-behind for a compiled XAML view that gets its view model from the IoC container and uses it
 * as the binding context.
 */
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SingleWavelengthView : ContentView
	{
		public SingleWavelengthView ()
		{
            SingleWavelengthViewModel vm = Factory.IocInstance.Get<SingleWavelengthViewModel>();
            InitializeComponent ();
            // The XAML-built child elements inherit this context and resolve their bindings
            // against the view model.
            this.BindingContext = vm;
		}        
    }
}
