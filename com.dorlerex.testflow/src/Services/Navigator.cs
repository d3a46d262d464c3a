/*
 * Keeps the Xamarin.Forms page stacks in step with the page, modal and popup state held in
 * ApplicationStates. A MainPage hosts a side menu and a detail NavigationPage, and the detail is
 * replaced for the job list and tool pages but pushed onto for every other page. State changes are
 * applied on the UI thread by popping and pushing until the stacks match. When the user pops a
 * page, the state stack is trimmed to the navigation stack. Start must be called before state
 * changes are followed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Extensions;
using Ralsanex.TestFlowNGMobile.App.Interface;
using Ralsanex.TestFlowNGMobile.App.Views;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Services
{
    class Navigator : INavigator
    {
        private readonly ApplicationStates _appStates;
        private readonly ViewFactory _viewFactory;
        /// <summary>
        /// Every push and pop made here, including modal and popup ones, is animated.
        /// </summary>
        public static readonly bool UseAnimation = true;
        private readonly MainPage _mainPage;
        private readonly NavigationPage _jobList;
        private INavigation _navigation;
        /// <summary>
        /// True while PopAllPages pops pages itself, so those pops are not fed back into the
        /// application state.
        /// </summary>
        private bool _isSyncPop;

        /// <summary>
        /// The popup last pushed by DisplayPopupPage; PopPopupPage only pops when this is set.
        /// </summary>
        public PopupPage PopupPage { get; private set; }

        private NavigationPage _navigationPage;

        public Navigator(ViewFactory viewFactory, ApplicationStates appStates)
        {
            _viewFactory = viewFactory;
            _appStates = appStates;

            var sideMenu = _viewFactory.Resolve<SideMenu>();
            _mainPage = new MainPage { Master = sideMenu };

            // Resolving the job list here also makes it the first detail page and hooks its Popped
            // event.
            _jobList = SetupDetailPage(ApplicationStates.Page.JobList);

            Application.Current.MainPage = _mainPage;
        }

        public void Start()
        {
            SetupStartPage();

            // Subscribing only in Start means state changes raised before Start are not followed.
            _appStates.PropertyChanged += AppStatesOnPropertyChanged;
        }

        #region AppState Synchronization

        private void NavPageOnPopped(object sender, NavigationEventArgs e)
        {
            // Only pops not started by PopAllPages, such as the back button or PopNavigationStack,
            // trim the state.
            if (_isSyncPop)
                return;
            SynchronizeApplicationState();
        }

        private void AppStatesOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ApplicationStates.PropertySelectedPage)
            {
                // Each change is handled on the UI thread, because it pushes or pops Xamarin.Forms
                // pages.
                TaskRunner.Current.RunOnUiThread(async () => await SynchronizePages());
                return;
            }

            if (e.PropertyName == ApplicationStates.PropertySelectedModalPage)
            {
                TaskRunner.Current.RunOnUiThread(async () => await RefreshModalPages());
                return;
            }

            if (e.PropertyName == ApplicationStates.PropertyPopupPage)
            {
                TaskRunner.Current.RunOnUiThread(async () => await RefreshPopupPages());
                return;
            }

            if (e.PropertyName == ApplicationStates.PropertyPushToolRequest)
                TaskRunner.Current.RunOnUiThread(() => ChangePagePresented(false));
        }

        private void SynchronizeApplicationState()
        {
            // For example, with 3 pages in the state and 2 on the navigation stack, one page is
            // popped from the state.
            while (_appStates.GetPageCount() > _navigation.NavigationStack.Count)
            {
                _appStates.PopPage();
            }
        }

        private async Task RefreshModalPages()
        {
            var modalCount = _appStates.GetModalPageCount();
            var popModal = false;

            // Pops until the navigation modal stack is no deeper than the state's; for example, 1
            // in the state and 3 on the stack pops 2.
            while (modalCount < _navigation.ModalStack.Count)
            {
                await PopModalAsync();
                popModal = true;
            }

            if (modalCount == 0)
            {
                // The side menu is closed only when the last modal was popped by this call.
                if (popModal)
                {
                    ChangePagePresented(false);
                }
                return;
            }

            var page = _appStates.SelectedModalPage;
            // A top modal of the selected type is kept instead of pushing a second copy.
            if (_navigation.ModalStack.Count > 0 && _viewFactory.IsSamePageType(page, _navigation.ModalStack.Last()))
                return;

            await DisplayModalPage(page);
        }

        private async Task RefreshPopupPages()
        {
            var page = _appStates.CurrentPopupPage;
            if (page != ApplicationStates.PopupPage.None)
            {
                await DisplayPopupPage(page);
                return;
            }
            await PopPopupPage();
        }

        private async Task SynchronizePages()
        {
            var pageCollection = _appStates.GetPages();

            // Trims the navigation stack to the state's length first. For example, state [JobList,
            // A, B] with stack [JobList, A, C] pops nothing here, then index 2 mismatches, so C is
            // popped and B pushed.
            await PopAllPages(pageCollection.Length);

            for (var iPage = 0; iPage < pageCollection.Length; iPage++)
            {
                var page = pageCollection[iPage];

                if (_navigation.NavigationStack.Count <= iPage)
                {
                    await PushPage(page);
                }
                else if (!SamePage(page, _navigation.NavigationStack[iPage]))
                {
                    await PopAllPages(iPage);
                    await PushPage(page);
                }
            }
            if (_mainPage != null)
            {
                // The swipe gesture for the menu is on only at the root page, and the menu is
                // closed after each sync.
                var isMenuGestureEnabled = _navigation.NavigationStack.Count == 1;
                _mainPage.IsPresented = false;
                _mainPage.IsGestureEnabled = isMenuGestureEnabled;
            }
        }

        private async Task PopAllPages(int iPage)
        {
            // An index of 0 pops nothing, since the job list and tool pages replace the whole
            // detail page in PushPage instead.
            if (_mainPage == null || iPage == 0)
                return;

            _isSyncPop = true;
            try
            {
                while (_navigation.NavigationStack.Count > iPage)
                {
                    await PopAsync();
                }
            }
            finally
            {
                // Cleared in finally, so a failed pop does not leave user pops ignored.
                _isSyncPop = false;
            }
        }
        

        #endregion

        #region Setup Navigation

        private bool IsPageInsideCustomNavigation(ApplicationStates.Page page, Page navPage)
        {
            if (navPage == null)
                return false;

            return _viewFactory.IsSamePageType(page, navPage);
        }

        private bool SamePage(ApplicationStates.Page page, Page navPage)
        {
            switch (page)
            {
                case ApplicationStates.Page.JobList:
                    return IsPageInsideCustomNavigation(page, navPage);
                case ApplicationStates.Page.OffJobExtension:
                    // A tool page never counts as a match, so it is rebuilt whenever the sync
                    // reaches it.
                    return false;
                default:
                    return _viewFactory.IsSamePageType(page, navPage);
            }
        }


        private async Task PushPage(ApplicationStates.Page page)
        {
            switch (page)
            {
                case ApplicationStates.Page.JobList:
                    SetupStartPage();
                    break;
                case ApplicationStates.Page.OffJobExtension:
                    SetupToolView();
                    break;
                default:
                    await SetupDefaultNavigation(page);
                    break;
            }
        }

        private async Task SetupDefaultNavigation(ApplicationStates.Page page)
        {
            var view = _viewFactory.Resolve(page);
            // A test extension page whose Initialize returns false is not pushed, leaving the
            // navigation stack shorter than the state.
            if (view is TestExtensionPage extensionPage && !extensionPage.Initialize())
                return;
            await _navigation.PushAsync(view, UseAnimation);
        }

        private void SetupToolView()
        {
            var toolCommand = _appStates.CurrentToolCommand;
            // Without a current tool command nothing is shown.
            if (toolCommand == null)
                return;

            var viewModel = toolCommand.ViewModel;
            if (toolCommand.ToolView.UsePageAsMainView)
            {
                var page = viewModel.MainView as Page;
                // A page that is already a NavigationPage is used directly as the detail; any
                // other page is wrapped.
                SetupDetailPage(page, true);
            }
            else
            {
                // Otherwise the resolved tool page is bound to the command's view model.
                SetupDetailPage(ApplicationStates.Page.OffJobExtension, viewModel);
            }
        }

        private void SetupStartPage()
        {
            ReplaceDetailPage(_jobList);
        }

        private NavigationPage SetupDetailPage(ApplicationStates.Page statePage, object viewModel = null)
        {
            var page = _viewFactory.Resolve(statePage);

            // Without a view model the resolved page keeps its own binding context.
            if (viewModel != null)
                page.BindingContext = viewModel;

            return SetupDetailPage(page);
        }

        private NavigationPage SetupDetailPage(Page page, bool tool = false)
        {
            try
            {
                NavigationPage navigationPage;

                if (tool && page is NavigationPage)
                {
                    navigationPage = page as NavigationPage;
                }
                else
                {
                    navigationPage = new CustomNavigationPage(page, Color.White);
                }

                ReplaceDetailPage(navigationPage);
                return navigationPage;
            }
            catch (Exception ex)
            {
                // Failures are logged as fatal and rethrown to the caller.
                Log.LogFatal(this, ex);
                throw;
            }
        }

        private void ReplaceDetailPage(NavigationPage navigationPage)
        {
            if (_navigationPage != null)
            {
                // Unhooks the old detail page so its pops no longer trim the state.
                _navigationPage.Popped -= NavPageOnPopped;
            }
            _navigationPage = navigationPage;
            _navigationPage.Popped += NavPageOnPopped;
            _navigation = _navigationPage.Navigation;

            _mainPage.Detail = _navigationPage;
            // The navigation is read again from the detail just assigned to the main page, so
            // later pushes go to it.
            _navigation = _mainPage.Detail.Navigation;
        }

        #endregion

        public async Task PopModalAsync()
        {
            try
            {
                // An empty modal stack is a no-op; errors from popping are logged and not passed
                // on.
                if (!_navigation.ModalStack.Any())
                    return;

                await _navigation.PopModalAsync(UseAnimation);
            }
            catch (Exception e)
            {
                Log.LogException(this, e);
            }
        }

        public async Task PushModalAsync(Page page)
        {
            if (page == null || _navigation == null)
                return;
            try
            {
                // Skips the push when this same page instance is already on top of the modal
                // stack.
                if (_navigation.ModalStack?.Reverse().FirstOrDefault() != page)
                {
                    await _navigation.PushModalAsync(page, UseAnimation);
                }
            }
            catch (Exception e)
            {
                Log.LogException(this, e);
            }
        }

        public Page ModalPage
        {
            get
            {
                if (_navigation == null || !_navigation.ModalStack.Any())
                    return null;

                return _navigation.ModalStack.Last();
            }
        }

        public Page DetailPage
        {
            get
            {
                if (_navigation == null)
                    return null;

                // Prefers the current page of the detail NavigationPage over the last entry of the
                // navigation stack.
                if (_navigationPage != null)
                {
                    return _navigationPage.CurrentPage;
                }
                return _navigation.NavigationStack.LastOrDefault();
            }
        }

        public async Task PresentMenu()
        {
            // When pages are stacked, the menu button acts as back and the menu stays closed.
            var navigate = await PopNavigationStack();
            if (navigate)
                return;

            ChangePagePresented(true);
        }

        private void ChangePagePresented(bool presented)
        {
            _mainPage.IsPresented = presented;
        }

        public async Task<bool> PopNavigationStack()
        {
            // Returns true only when a page was popped, which needs at least two pages on the
            // stack.
            if (_navigation != null && _navigation.NavigationStack.Count > 1)
            {
                await PopAsync();
                return true;
            }
            return false;
        }


        private async Task PopAsync()
        {
            if (_appStates.SelectedPage == ApplicationStates.Page.JobList)
            {
                // Resets the bar colour before popping while the job list is the selected page.
                _navigationPage.BarBackgroundColor = CustomNavigationPage.DefaultBarColor;
            }
            await _navigation.PopAsync(UseAnimation);
        }

        private async Task DisplayModalPage(ApplicationStates.ModalPage page)
        {
            // None shows nothing.
            if (page == ApplicationStates.ModalPage.None)
                return;

            var viewPage = _viewFactory.Resolve(page);
            await PushModalAsync(viewPage);
        }

        private async Task<bool> DisplayPopupPage(ApplicationStates.PopupPage page)
        {
            // The page is recorded before the push, so a later PopPopupPage pops it even if the
            // push threw.
            PopupPage = _viewFactory.Resolve(page);
            try
            {
                await PopupNavigation.Instance.PushAsync(PopupPage, true);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // The result is true whether or not the push succeeded.
            return true;
        }

        private async Task PopPopupPage()
        {
            if (PopupPage == null)
                return;

            // Cleared before popping, so a second call does nothing until a new popup is shown.
            PopupPage = null;

            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
