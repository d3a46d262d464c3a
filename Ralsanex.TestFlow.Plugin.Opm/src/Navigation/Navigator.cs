/*
 * Keeps Xamarin.Forms navigation in step with a shared ApplicationStates object. The constructor
 * registers itself on that object and listens to its PropertyChanged, and each watched change runs
 * on the UI thread to rebuild the page stack, the modal stack or the state-driven popup. Pages
 * come from the Factory, either by type or by resolving a state enum value. Page and modal work
 * goes through the Navigation of one static navigation page, so SetNavigationPage has to run
 * before any navigation. Popups use the global Rg.Plugins.Popup PopupNavigation instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.Opm.TestFlow;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Ralsanex.TestFlow.Plugin.Opm.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Navigation
{
    internal class Navigator : INavigator
    {
        /// <summary>
        /// Static, so every Navigator instance shares it and the last SetNavigationPage call wins.
        /// </summary>
        private static OpmNavigationPage principalPage;

        private readonly Factory factory;
        private readonly ApplicationStates appStates;
        /// <summary>
        /// Set only by DisplayPopupPage; PopPopupPage uses it to tell whether a state-driven popup
        /// is open.
        /// </summary>
        private PopupPage popupPage;
        /// <summary>
        /// Used only by the private modal push and pop; the constructor sets it to true, so those
        /// always animate.
        /// </summary>
        private readonly bool useAnimation;

        /// <summary>
        /// Reads principalPage without a check, so it throws until SetNavigationPage has run.
        /// </summary>
        private static INavigation Navigation => principalPage.Navigation;

        /// <summary>
        /// Links both ways: appStates gets a reference to this navigator, and this navigator reacts
        /// to the property changes of appStates.
        /// </summary>
        public Navigator(Factory factory, ApplicationStates appStates)
        {
            this.factory = factory;
            this.appStates = appStates;
            this.appStates.Navigator = this;
            this.appStates.PropertyChanged += AppStatesOnPropertyChanged;
            useAnimation = true;
        }

        /// <summary>
        /// Throws when the page already has a BindingContext, for example one set in its own
        /// constructor, so pages used with the view-model overloads must leave it null.
        /// </summary>
        private static void SetBindingContext(Page page, object viewModel)
        {
            if (page.BindingContext != null) throw new Exception("The binding context of the page should be null when using this method of Navigator");
            page.BindingContext = viewModel;
        }

        public void SetNavigationPage(OpmNavigationPage opmNavigationPage)
        {
            principalPage = opmNavigationPage;
        }


        public Page GetNavigationPage()
        {
            return principalPage;
        }

        /// <summary>
        /// Checks the changed name against four properties. Each match hands its refresh to
        /// TaskRunner.Current.RunOnUiThread, so the navigation calls run on the UI thread.
        /// </summary>
        private void AppStatesOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ApplicationStates.PROPERTY_JUMP_TO_ROOT_PAGE) TaskRunner.Current.RunOnUiThread(async () => await JumpToRootPage());
            if (e.PropertyName == nameof(appStates.SelectedPage)) TaskRunner.Current.RunOnUiThread(async () => await SynchronizePages());
            if (e.PropertyName == nameof(appStates.SelectedModalPage)) TaskRunner.Current.RunOnUiThread(async () => await RefreshModalPages());
            if (e.PropertyName == nameof(appStates.CurrentPopupPage)) TaskRunner.Current.RunOnUiThread(async () => await RefreshPopupPage());
        }

        /// <summary>
        /// Pops the navigation stack to its root and leaves modal pages and popups as they are.
        /// </summary>
        private async Task JumpToRootPage()
        {
            await PopAllPagesAsync();
        }

        #region PAGES

        /// <summary>
        /// Trims the stack to the number of pages in the state, then pushes only at indexes beyond
        /// the current depth. Pages already present are kept by position, and their type is not
        /// checked. Example: a stack of 1 with a state of 3 pushes pages[1] and pages[2]; a stack
        /// of 4 with a state of 2 pops two and pushes nothing.
        /// </summary>
        private async Task SynchronizePages()
        {
            ApplicationStates.Page[] pages = appStates.GetPages();
            await PopAllPages(pages.Length);

            for (int iPage = 0; iPage < pages.Length; iPage++)
            {
                ApplicationStates.Page page = pages[iPage];
                if (Navigation.NavigationStack.Count <= iPage) await PushPage(page);
            }
        }

        private async Task PushPage(ApplicationStates.Page page)
        {
            Page pageToDisplay = factory.Resolve(page);
            await PushPageAsync(pageToDisplay);
        }

        /// <summary>
        /// The argument is a target depth. Zero returns at once, so an empty page list never pops
        /// anything.
        /// </summary>
        private async Task PopAllPages(int iPage)
        {
            if (iPage == 0) return;
            while (Navigation.NavigationStack.Count > iPage) await PopPageAsync();
        }

        public Task PushPageAsync<TPage>() where TPage : Page
        {
            TPage page = factory.Get<TPage>();
            return Navigation.PushAsync(page);
        }

        public Task PushPageAsync(Page page)
        {
            return Navigation.PushAsync(page);
        }

        public Task PopPageAsync()
        {
            return Navigation.PopAsync();
        }

        public Task PushPageAsync<TPage, TViewModel>(TViewModel viewModel) where TPage : Page
        {
            TPage page = factory.Get<TPage>();
            SetBindingContext(page, viewModel);
            return Navigation.PushAsync(page);
        }

        /// <summary>
        /// Sets up the view model the page already holds. The cast throws if that BindingContext is
        /// some other type, and a null delegate simply skips the setup.
        /// </summary>
        public Task PushPageAsync<TPage, TViewModel>(Action<TViewModel> viewModelInitDelegate) where TPage : Page
        {
            TPage page = factory.Get<TPage>();
            viewModelInitDelegate?.Invoke((TViewModel) page.BindingContext);
            return Navigation.PushAsync(page);
        }

        public Task PopAllPagesAsync()
        {
            return Navigation.PopToRootAsync();
        }

        #endregion

        #region MODAL

        /// <summary>
        /// Pops modal pages while the stack is deeper than the count in the state, reading the
        /// count again after each pop. It then pushes SelectedModalPage, unless the state wants no
        /// modal page or the top modal already has that page type. Example: with a count of 1 and a
        /// stack of 3, two pages are popped; if the remaining top differs in type, the selected
        /// page is pushed on it.
        /// </summary>
        private async Task RefreshModalPages()
        {
            int modalPageCount = appStates.GetModalPageCount();
            while (modalPageCount < Navigation.ModalStack.Count)
            {
                await PopModalAsync();
                modalPageCount = appStates.GetModalPageCount();
            }

            if (modalPageCount == 0) return;
            var page = appStates.SelectedModalPage;
            if (Navigation.ModalStack.Count > 0 && factory.IsSamePageType(page, Navigation.ModalStack.Last())) return;
            await DisplayModalPage(page);
        }

        private async Task DisplayModalPage(ApplicationStates.ModalPage page)
        {
            if (page == ApplicationStates.ModalPage.None) return;
            Page pageToDisplay = factory.Resolve(page);
            await PushModalAsync(pageToDisplay);
        }

        private async Task PopModalPage()
        {
            await PopModalPageAsync();
        }

        private Task PushModalPage(Page modalPage)
        {
            return Navigation.PushModalAsync(modalPage);
        }

        public Task PushModalPageAsync<TPage>() where TPage : Page
        {
            TPage page = factory.Get<TPage>();
            return Navigation.PushModalAsync(page);
        }

        public Task PushModalPageAsync<TPage, TViewModel>(TViewModel viewModel) where TPage : Page
        {
            TPage page = factory.Get<TPage>();
            SetBindingContext(page, viewModel);
            return Navigation.PushModalAsync(page);
        }

        /// <summary>
        /// Returns without pushing when the page is null or is already on top of the modal stack,
        /// compared by reference. A failing push is logged, not rethrown.
        /// </summary>
        private async Task PushModalAsync(Page page)
        {
            if (page == null) return;
            if (Navigation == null) return;
            try
            {
                if (Navigation.ModalStack?.Reverse().FirstOrDefault() != page) await Navigation.PushModalAsync(page, useAnimation);
            }
            catch (Exception e)
            {
                Log.LogException(this, e);
            }
        }

        public Task PopModalPageAsync()
        {
            return Navigation.PopModalAsync();
        }

        /// <summary>
        /// The argument goes straight to Xamarin's animated flag, so true animates the pop.
        /// </summary>
        public Task PopModalPageAsync(bool removeAnimation)
        {
            return Navigation.PopModalAsync(removeAnimation);
        }

        /// <summary>
        /// Does nothing on an empty modal stack. Errors are logged and swallowed, so a refresh can
        /// carry on.
        /// </summary>
        private async Task PopModalAsync()
        {
            try
            {
                if (!Navigation.ModalStack.Any()) return;
                await Navigation.PopModalAsync(useAnimation);
            }
            catch (Exception e)
            {
                Log.LogException(this, e);
            }
        }
        #endregion

        #region POPUP
        /// <summary>
        /// None closes the state-driven popup; any other value resolves and pushes a new one.
        /// </summary>
        private async Task RefreshPopupPage()
        {
            var page = appStates.CurrentPopupPage;
            if (page == ApplicationStates.PopupPage.None)
            {
                await PopPopupPage();
                return;
            }

            await DisplayPopupPage(page);
        }
        /// <summary>
        /// A factory result that is not a PopupPage leaves the field null, and push errors are
        /// discarded. Each call replaces the field, so only the latest state-driven popup is
        /// remembered.
        /// </summary>
        private async Task DisplayPopupPage(ApplicationStates.PopupPage page)
        {
            popupPage = factory.Resolve(page) as PopupPage;

            try
            {
                await PushPopupAsync(popupPage);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pops whatever popup is on top of the global stack, then forgets the tracked page.
        /// </summary>
        private async Task PopPopupPage()
        {
            if (popupPage == null) return;
            await PopPopupAsync();
            popupPage = null;
        }

        /// <summary>
        /// Removes the first popup on the stack that matches, wherever it lies in the stack.
        /// </summary>
        private async Task PopPopupAsync(Func<PopupPage, bool> predicate)
        {
            // When no popup matches, nothing is removed and no error is raised.
            var page = PopupNavigation.Instance.PopupStack.FirstOrDefault(predicate);
            if (page != null)
                await PopupNavigation.Instance.RemovePageAsync(page, true);
        }

        public Task PushPopupAsync<TPopupPage>() where TPopupPage : PopupPage
        {
            TPopupPage popupPage = factory.Get<TPopupPage>();
            return PushPopupAsync(popupPage);
        }

        public Task PushPopupAsync(PopupPage page)
        {
            return PopupNavigation.Instance.PushAsync(page, true);
        }

        /// <summary>
        /// Uses is, so the first popup of TPopupPage or of a subclass is removed.
        /// </summary>
        public Task PopPopupAsync<TPopupPage>() where TPopupPage : PopupPage
        {
            return PopPopupAsync(page => page is TPopupPage);
        }

        public async Task PopPopupAsync()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        public Task PushPopupAsync<TPopupPage, TViewModel>(TViewModel viewModel) where TPopupPage : PopupPage
        {
            TPopupPage page = factory.Get<TPopupPage>();
            SetBindingContext(page, viewModel);
            return PushPopupAsync(page);
        }

        #region Loading


        /// <summary>
        /// Each call creates a new LoadingPopup, and each call to PopLoadingPopupAsync removes one,
        /// so two pushes need two pops.
        /// </summary>
        public Task PushLoadingPopupAsync()
        {
            return PushPopupAsync(new Views.ManualResult.LoadingPopup());
        }

        public Task PopLoadingPopupAsync()
        {
            return PopPopupAsync(page => page is Views.ManualResult.LoadingPopup);
        }


        /// <summary>
        /// Matches by Equals on BindingContext, so it finds a popup that was pushed with this view
        /// model through the view-model overload.
        /// </summary>
        public Task PopPopupAsync(ViewModels.Base.BaseViewModel viewModel)
        {
            return PopPopupAsync(page => Equals(page.BindingContext, viewModel));
        }

        #endregion

        #endregion
    }
}
