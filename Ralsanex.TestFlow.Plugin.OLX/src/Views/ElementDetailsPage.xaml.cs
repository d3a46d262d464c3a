/*
 * A Xamarin.Forms page that wraps the nested ElementDetailContentView and reaches its named
 * children through FindByName. It sets a localized title, returns the inner scroll view to its
 * start on every layout pass, disposes child views when the page disappears, and passes back
 * navigation to the details view's view model.
 */
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElementDetailsPage : ContentPage, IGoBackPage
    {
        public ElementDetailsPage()
        {
            InitializeComponent();

            Title = Ralsanex.TestFlow.Plugin.OLX.Resources.Resources.ElementDetails;
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // The `as` cast gives null when no element has this name or it is not a ScrollView, so
            // the check skips the scroll.
            var scrollView = ElementDetailContentView.FindByName("ElementScrollView") as ScrollView;
            if (scrollView != null)
            {
                // The call is not awaited and is not animated, so each layout pass jumps the
                // content back to its start.
                scrollView.ScrollToAsync(scrollView, ScrollToPosition.Start, false);
            }

            base.LayoutChildren(x, y, width, height);
        }

        /// <inheritdoc />
        protected override void OnDisappearing()
        {
            // A child view that is absent or does not implement IDisposePage becomes null here,
            // and the `?.` calls below skip it.
            var elementNavigationView = ElementDetailContentView.FindByName<ContentView>("ElementNavigationView") as IDisposePage;
            var elementDetails = ElementDetailContentView.FindByName<ContentView>("ElementDetailsView") as IDisposePage;
            var thresholdView = ElementDetailContentView.FindByName<ContentView>("ThresholdView") as IDisposePage;
            var groupElementsView = ElementDetailContentView.FindByName<ContentView>("GroupElementsView") as IDisposePage;

            elementNavigationView?.Dispose();
            elementDetails?.Dispose();
            thresholdView?.Dispose();
            groupElementsView?.Dispose();

            base.OnDisappearing();
        }

        /// <summary>
        /// The IGoBackPage call is passed to the details view's ElementDetailsViewModel, and
        /// nothing happens while that view has no binding context.
        /// </summary>
        public void GoBack()
        {
            var elementView = ElementDetailContentView.FindByName<ContentView>("ElementDetailsView"); 
            if(elementView.BindingContext!=null) 
                (elementView.BindingContext as ElementDetailsViewModel).GoBack();
        }
    }
}
