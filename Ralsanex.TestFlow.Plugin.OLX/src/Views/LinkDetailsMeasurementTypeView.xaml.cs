/*
 * Xamarin.Forms view that resolves its view model from the IoC factory, builds its XAML, binds to
 * that model and passes disposal on to it.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
    using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkDetailsMeasurementTypeView : ContentView, IDisposePage
    {
        private LinkDetailsMeasurementTypeViewModel viewModel;

        public LinkDetailsMeasurementTypeView()
        {
            this.viewModel = Factory.IocInstance.Get<LinkDetailsMeasurementTypeViewModel>();
            this.InitializeComponent();
            // The binding context is set only after InitializeComponent, so the XAML bindings
            // resolve against this view model.
            this.BindingContext = this.viewModel;
        }

        public void Dispose()
        {
            // Disposal is skipped if the factory returned null.
            if (this.viewModel != null)
            {
                this.viewModel.Dispose();
            }
        }
    }
}
