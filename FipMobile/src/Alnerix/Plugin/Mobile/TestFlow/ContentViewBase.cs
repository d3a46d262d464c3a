/*
 * Hosts the test-flow screen as a single view, with a navigation strip pinned to the top and a
 * SpaView filling the space below it. SetMainContent and SetInfoContent swap the SpaView's two
 * slots, deactivating the outgoing IActivableView before activating the incoming one. State
 * changes arrive through SubjectChange, which moves the work to the UI thread. When the modal
 * state returns to None, closable modal pages are popped off the navigation stack.
 */
using System.Threading.Tasks;
using Android.Content;
using FipApp.States;
using FipMobile.Ui.Pages;
using FipMobile.UiNew.Pages;
using Ralsanex.Fip.ViewModels;
using Xamarin.Forms;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    class ContentViewBase : ContentView, IStatesObserver, IObserver<ApplicationStates>
    {
        private SpaView _spaView;
        private readonly ViewFactory _viewFactory;
        private readonly ContentView _navigationContent;

        public ContentViewBase(ViewFactory viewFactory) : base()
        {
            _viewFactory = viewFactory;

            _spaView = new SpaView();

            _navigationContent = new ContentView() { HorizontalOptions = LayoutOptions.FillAndExpand };

            var content = new RelativeLayout();
            // The navigation strip sits at the origin and spans the full parent width, and its
            // height comes from its own content.
            content.Children.Add(_navigationContent,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width));

            // The SpaView's top edge and height both follow the navigation strip, so with an
            // 800-tall parent and a 60-tall strip it starts at y=60 and is 740 tall.
            content.Children.Add(_spaView,
                Constraint.Constant(0),
                Constraint.RelativeToView(_navigationContent, (p, view) => view.Height),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToView(_navigationContent, (p, view) => p.Height - view.Height));

            Content = content;
        }

        public void SetMainContent(View view)
        {
            // Passing the view already in the slot is a no-op, so it is not deactivated and
            // reactivated.
            if (_spaView.MainContent == view)
            {
                return;
            }

            // The outgoing occupant is deactivated before the slot changes, so the incoming view
            // is only activated after it.
            if (_spaView.MainContent is IActivableView)
            {
                (_spaView.MainContent as IActivableView).Deactivate();
            }

            _spaView.MainContent = view;

            if (_spaView.MainContent is IActivableView)
            {
                (_spaView.MainContent as IActivableView).Activate();

                // An activable main view also reactivates the info container's InfoView, while a
                // non-activable main view leaves the info view as it is.
                if (_spaView.InfoContent is TestInfoViewContainer)
                    (_spaView.InfoContent as TestInfoViewContainer).InfoView.Activate();
            }
        }

        public void SetInfoContent(View view)
        {
            if (_spaView.InfoContent == view)
            {
                return;
            }

            // This follows the same swap order as SetMainContent but never touches the main slot
            // or the InfoView inside it.
            if (_spaView.InfoContent is IActivableView)
            {
                (_spaView.InfoContent as IActivableView).Deactivate();
            }

            _spaView.InfoContent = view;

            if (_spaView.InfoContent is IActivableView)
            {
                (_spaView.InfoContent as IActivableView).Activate();
            }
        }

        internal void SetNavigationButtons(NavigationLayout navigation)
        {
            // Replacing the strip's content changes its height, which the SpaView's constraints
            // are built from.
            _navigationContent.Content = navigation;
        }

        private async Task RefreshModalPage(ApplicationStates modifications)
        {
            // Only the None state triggers removal; any other modal state leaves the modal stack
            // untouched here.
            if (modifications.ModalState == ModalState.None)
                await RemoveModalPages();
        }

        /// <summary>
        /// Pops modal pages from the top of the stack while the top-level loop sees any left.
        /// </summary>
        private async Task RemoveModalPages()
        {
            while (Navigation.ModalStack.Count > 0)
            {
                var modalPage = Navigation.ModalStack[Navigation.ModalStack.Count - 1] as IModalPage;
                // If the top modal page cannot close or is not an IModalPage, nothing is popped
                // and the loop stops there.
                if (modalPage != null && modalPage.CanClose)
                {
                    // The page is closed before it is popped and hidden only after the pop has
                    // completed.
                    modalPage.Close();
                    await Navigation.PopModalAsync();

                    HideModalPage(modalPage);
                }
                else
                {
                    break;
                }
            }
        }

        private async Task PushModalPage<TPage>() where TPage : Page, IModalPage
        {
            // The page instance comes from the view factory rather than being constructed here.
            var page = _viewFactory.GetPage<TPage>();
            await Navigation.PushModalAsync(page);
        }

        private void HidePage(Page page)
        {
            // A null check lets HideModalPage pass an IModalPage that is not a Page without
            // failing.
            if (page == null)
            {
                return;
            }

            page.IsVisible = false;
        }

        private void HideModalPage(IModalPage modalPage)
        {
            HidePage(modalPage as Page);
        }

        public void SubjectChange(ApplicationStates modifications)
        {
            // BeginInvokeOnMainThread queues the refresh on the UI thread and returns immediately,
            // so SubjectChange does not wait for the pops to finish.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await RefreshModalPage(modifications);
            });
        }
    }
}
