/*
 * Builds the link details layout and, whenever the LinkDetailsViewModel from the IoC container
 * raises Refreshscroll, jumps the named ScrollView back to its top.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkDetailsView : ContentView
    {
        LinkDetailsViewModel linkDetailsViewModel;
        public LinkDetailsView()
        {
            InitializeComponent();
            linkDetailsViewModel = Factory.IocInstance.Get<LinkDetailsViewModel>();
            // The handler stays attached for the life of this view.
            linkDetailsViewModel.Refreshscroll += LinkDetailsViewModel_Refreshscroll;
        }

        private void LinkDetailsViewModel_Refreshscroll()
        {
            // The lookup uses the XAML name; if no such element exists or it is not a ScrollView,
            // the result is null and nothing scrolls.
            var LinkDetailScrollView = this.FindByName("LinkDetailScrollView") as ScrollView;
            if (LinkDetailScrollView != null)
            {
                // Scrolling to the ScrollView's own start, unanimated, resets it to the top; the
                // task is not awaited.
                LinkDetailScrollView.ScrollToAsync(LinkDetailScrollView, ScrollToPosition.Start, false);
            }
        }
    }
}
