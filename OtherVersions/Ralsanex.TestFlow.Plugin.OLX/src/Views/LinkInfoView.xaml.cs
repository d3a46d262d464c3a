/*
 * Builds a Xamarin.Forms view bound to a view model from the container, then sets a minimum width
 * on its verdict label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkInfoView : ContentView
    {
        public LinkInfoView()
        {
            var viewModel = Factory.IocInstance.Get<ViewModels.LinkInfoViewModel>();

            InitializeComponent();

            BindingContext = viewModel;
            // VerdictLabel is created by InitializeComponent, so this must come after it.
            VerdictLabel.MinimumWidthRequest = 210;
        }
    }
}
