/*
 * Shows the element details screen. It titles the page from resources, scrolls the inner scroll
 * view back to the top on each layout pass, and disposes its named child views when the page
 * disappears. It also hands back navigation to the view model bound to the details view.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
	using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
	using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ElementDetailsPage : ContentPage, IGoBackPage
    {
		public ElementDetailsPage()
		{
			InitializeComponent();
			this.Title = Ralsanex.TestFlow.Plugin.OLX.Resources.Resources.ElementDetails;
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			// The as cast gives null when the named view is not a ScrollView, and the check below
			// then skips the scroll.
			ScrollView scrollView = ElementDetailContentView.FindByName("ElementScrollView") as ScrollView;

			if (scrollView != null)
			{
				// The scroll is not awaited, so layout goes on while the view jumps to the top
				// with no animation.
				scrollView.ScrollToAsync(scrollView, ScrollToPosition.Start, false);
			}

			base.LayoutChildren(x, y, width, height);
		}

		protected override void OnDisappearing()
		{
			// A view that does not implement IDisposePage casts to null and is not disposed.
			var navigationView = ElementDetailContentView.FindByName<ContentView>("ElementNavigationView") as IDisposePage;
			var detailView = ElementDetailContentView.FindByName<ContentView>("ElementDetailsView") as IDisposePage;
			var thresholdView = ElementDetailContentView.FindByName<ContentView>("ThresholdView") as IDisposePage;
			var groupView = ElementDetailContentView.FindByName<ContentView>("GroupElementsView") as IDisposePage;


			if (navigationView != null)
			{
				navigationView.Dispose();
			}

			if (detailView != null)
			{
				detailView.Dispose();
			}

			if (thresholdView != null)
			{
				thresholdView.Dispose();
			}

			if (groupView != null)
			{
				groupView.Dispose();
			}

			base.OnDisappearing();
		}

		public void GoBack()
		{
			var detailsView = ElementDetailContentView.FindByName<ContentView>("ElementDetailsView");

			// With no binding context set, going back does nothing.
			if (detailsView.BindingContext != null)
			{
				(detailsView.BindingContext as ElementDetailsViewModel).GoBack();
			}
		}
    }
}
