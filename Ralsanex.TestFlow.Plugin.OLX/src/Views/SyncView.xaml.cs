using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    /// <summary>
    /// Defines the <see cref="SyncView" />.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncView : ContentView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncView"/> class.
        /// </summary>
        public SyncView()
        {
            // The view model is resolved from the container rather than passed in, so the view
            // keeps its parameterless constructor for XAML use.
            var viewModel = Factory.IocInstance.Get<SyncOnJobViewModel>();
            this.InitializeComponent();
            this.BindingContext = viewModel;
        }
    }
}
