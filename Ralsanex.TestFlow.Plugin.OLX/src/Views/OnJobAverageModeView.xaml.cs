/*
 * Shows a XAML-compiled view whose bindings read from the view model passed to its constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OnJobAverageModeView : ContentView
	{
		public OnJobAverageModeView (Ralsanex.TestFlow.Plugin.OLX.ViewModels.OnJobAverageModePageViewModel viewModal)
		{
			InitializeComponent ();
			// Elements built from the XAML inherit this context unless they set their own.
			BindingContext = viewModal;
		}
	}
}
