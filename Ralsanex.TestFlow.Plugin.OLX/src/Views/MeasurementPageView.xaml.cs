/*
 * Resolves its view model from the IoC container, loads the compiled XAML, then makes that view
 * model the page's binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class MeasurementPageView
  {
    public MeasurementPageView()
    {
      MeasurementPageViewModel measurementPageViewModel = Factory.IocInstance.Get<MeasurementPageViewModel>();

      InitializeComponent();

      // Bindings declared in the XAML resolve against this view model from here on.
      BindingContext = measurementPageViewModel;
    }
  }
}
