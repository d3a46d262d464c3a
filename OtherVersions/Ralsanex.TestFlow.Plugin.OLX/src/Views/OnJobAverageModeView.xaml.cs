/*
 * Builds the XAML-compiled view and binds it to the given view model.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnJobAverageModeView : ContentView
    {
        public OnJobAverageModeView(OnJobAverageModePageViewModel viewModal)
        {
            InitializeComponent();
            // The XAML bindings on this view and its child elements resolve against viewModal.
            BindingContext = viewModal;
        }
    }
}
