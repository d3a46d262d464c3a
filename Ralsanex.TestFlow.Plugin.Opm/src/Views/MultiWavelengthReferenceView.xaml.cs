/*
 * Resolves its view model from the IoC container, loads the compiled XAML, sets a localized header
 * title, then binds to the view model.
 */
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiWavelengthReferenceView : Xamarin.Forms.ContentView
    {
        public MultiWavelengthReferenceView()
        {
            var viewModel = Factory.IocInstance.Get<ViewModels.MultiWavelengthViewModel>();

            InitializeComponent();
            // HeaderTitle is created by InitializeComponent, so it must only be set after that
            // call.
            HeaderTitle.Text = Opm.Resources.Resources.References;
            BindingContext = viewModel;
        }
    }
}
