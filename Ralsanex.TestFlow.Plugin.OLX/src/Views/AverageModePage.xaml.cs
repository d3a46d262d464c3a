/*
 * Shows the average-mode content under a toolbar, with a localized title, and hands back
 * navigation to the link-info view model inside the embedded view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Ralsanex.TestFlow.Plugin.OLX.Views.Controls;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AverageModePage : CommonToolbarPage, IGoBackPage
    {
        public AverageModePage()
        {
            InitializeComponent();
            Title = Ralsanex.TestFlow.Plugin.OLX.Resources.Resources.OLXMeasurement;
        }

        public void GoBack()
        {
            // Looked up by name through the embedded view's name scope; back navigation does
            // nothing until a binding context is set.
            ContentView linkView = averageModeView.FindByName<ContentView>("linkInfoView");
            if (linkView.BindingContext != null)
            {
                (linkView.BindingContext as LinkInfoViewModel).GoBack();
            }
        }
    }
}
