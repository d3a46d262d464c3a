/*
 * Navigation contract for the plugin: sets and returns the navigation page, and pushes and pops
 * regular pages, modal pages and popups by type, with or without a view model. It also has a
 * dedicated loading popup. The commands read the returned page's Navigation.ModalStack to decide
 * whether a modal may open.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Ralsanex.TestFlow.Plugin.Opm.TestFlow;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Navigation
{
    public interface INavigator
    {
        void SetNavigationPage(OpmNavigationPage opmNavigationPage);
        Page GetNavigationPage();
        Task PushPageAsync<TPage>() where TPage : Page;
        Task PushPageAsync<TPage, TViewModel>(TViewModel viewModel) where TPage : Page;
        /// <summary>
        /// Takes an initializer delegate for the view model instead of a ready instance.
        /// </summary>
        Task PushPageAsync<TPage, TViewModel>(System.Action<TViewModel> viewModelInitDelegate) where TPage : Page;
        Task PopPageAsync();
        Task PopAllPagesAsync();
        Task PushModalPageAsync<TPage>() where TPage : Page;
        Task PushModalPageAsync<TPage, TViewModel>(TViewModel viewModel) where TPage : Page;
        Task PopModalPageAsync();
        Task PopModalPageAsync(bool removeAnimation);
        Task PushPopupAsync<TPopupPage>() where TPopupPage : PopupPage;
        Task PushPopupAsync<TPopupPage, TViewModel>(TViewModel viewModel) where TPopupPage : PopupPage;
        Task PushPopupAsync(PopupPage page);
        Task PushLoadingPopupAsync();
        Task PopPopupAsync();
        Task PopPopupAsync<TPopupPage>() where TPopupPage : PopupPage;
        Task PopLoadingPopupAsync();
        Task PopPopupAsync(BaseViewModel viewModel);
    }
}
