/*
 * Content view that resolves its view model from the container, binds its XAML to it, and disposes
 * it along with the view.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Xaml;
namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElementDetailsView : ContentView, IDisposePage
    {
        public ElementDetailsViewModel viewModel;

        public ElementDetailsView()
        {
            viewModel = Factory.IocInstance.Get<ElementDetailsViewModel>();
            InitializeComponent();

            // Assigned after InitializeComponent so the loaded XAML bindings resolve against this
            // view model.
            BindingContext = viewModel;
        }

        public void Dispose()
        {
            // Disposal is skipped when no view model is held.
            if(viewModel != null)
                viewModel.Dispose();
        }
    }
}
