/*
 * Shows a Xamarin.Forms page bound to the WifiPasswordViewModel it receives, forwards back
 * navigation to that view model, and disposes it when the page disappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WifiPasswordPage : ContentPage, IGoBackPage
	{
		public WifiPasswordPage(WifiPasswordViewModel viewModel)
		{
			InitializeComponent();
			BindingContext = viewModel;
		}

		public void GoBack()
		{
			// The type check skips the call when BindingContext is null or has been replaced by
			// another type.
			if (BindingContext is WifiPasswordViewModel viewModel)
			{
				viewModel.GoBack();
			}
		}

		protected override void OnDisappearing()
		{
			// Runs on every disappearance, so a page shown again keeps the already disposed view
			// model.
			if (BindingContext is WifiPasswordViewModel viewModel)
			{
				viewModel.Dispose();
			}

			base.OnDisappearing();
		}
	}
}
