/*
 * A content view that gets its view model from the IoC container, binds its XAML to it, and passes
 * its own Dispose call on to that view model.
 */
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    /// <summary>
    /// View with navigation elements.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElementNavigationView : ContentView, IDisposePage
    {
        private ElementNavigationViewModel viewModel;

        public ElementNavigationView()
        {
            this.viewModel = Factory.IocInstance.Get<ElementNavigationViewModel>();
            this.InitializeComponent();
            // Bindings declared in the markup resolve against this view model once it becomes the
            // binding context.
            this.BindingContext = this.viewModel;
        }

        public void Dispose()
        {
            // The view model is disposed only when one was set.
            if (this.viewModel != null)
            {
                this.viewModel.Dispose();
            }
        }
    }
}
