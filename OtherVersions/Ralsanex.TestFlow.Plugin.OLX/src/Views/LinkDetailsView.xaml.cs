/*
 * Resolves its view model from the IoC container itself and listens for that view model's
 * Refreshscroll event. On the event, it moves the named scroll view back to the top.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkDetailsView : ContentView
    {
        private LinkDetailsViewModel linkDetailsViewModel;
        public LinkDetailsView()
        {
            InitializeComponent();

            linkDetailsViewModel = Factory.IocInstance.Get<LinkDetailsViewModel>();
            
            linkDetailsViewModel.Refreshscroll += LinkDetailsViewModel_Refreshscroll;
        }

        private void LinkDetailsViewModel_Refreshscroll()
        {
            var scrollView = FindByName("LinkDetailScrollView") as ScrollView;
            if (scrollView != null)
            {
                // Jumps to the start without animation. The returned task is not awaited, so the
                // handler returns at once.
                scrollView.ScrollToAsync(scrollView, ScrollToPosition.Start, false);
            }
        }
    }
}
