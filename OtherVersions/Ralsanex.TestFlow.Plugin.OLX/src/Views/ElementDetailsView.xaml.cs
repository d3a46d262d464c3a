/*
 * Shows element details as a reusable view bound to a view model from the container, and disposes
 * that view model through IDisposePage.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElementDetailsView : ContentView , IDisposePage
    {
        public ElementDetailsViewModel viewModel;
        public ElementDetailsView()
        {
            // Resolved before InitializeComponent, so the view model exists when it becomes the
            // binding context.
            viewModel = Factory.IocInstance.Get<ElementDetailsViewModel>();
            InitializeComponent();
            this.BindingContext = viewModel;
        }

        public void Dispose()
        {
            // viewModel is a public writable field and may have been cleared.
            if (viewModel != null)
            {
                viewModel.Dispose();
            }
        }
    }
}
