/*
 * Code-behind that builds the measurement page and binds it to a MeasurementPageViewModel resolved
 * from Factory.IocInstance.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.Xaml.Extensions;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurementPageView
    {
        public MeasurementPageView()
        {
            MeasurementPageViewModel ViewModel =
                Factory.IocInstance.Get<MeasurementPageViewModel>();
            InitializeComponent();
            // Set after InitializeComponent, so XAML bindings resolve against the resolved view
            // model and not against any context set in markup.
            BindingContext = ViewModel;
        }
    }
}
