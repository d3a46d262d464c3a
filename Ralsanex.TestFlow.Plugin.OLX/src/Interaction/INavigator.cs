/*
 * Navigation contract for the plugin. It holds the root OlxNavigationPage and pushes or pops
 * ordinary pages, modal pages and Rg.Plugins.Popup popups. Pages are named by type parameter,
 * optionally with a view model passed directly or built through an initialization delegate. Popups
 * can also be removed by instance, type or view model, and a dedicated pair shows and hides a
 * loading popup.
 */
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Interaction
{
    public interface INavigator
    {
        void SetNavigationPage(OlxNavigationPage olxNavigationPage);
        Page GetNavigationPage();
        Task PushPageAsync<TPage>() where TPage : Page;
        Task PushPageAsync<TPage, TViewModel>(TViewModel viewModel) where TPage : Page;
        Task PushPageAsync<TPage, TViewModel>(Action<TViewModel> viewModelInitDelegate) where TPage : Page;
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
        Task PopPopupAsync(PopupPage page);
        Task PopPopupAsync<TPopupPage>() where TPopupPage : PopupPage;
        Task PopLoadingPopupAsync();
        Task PopPopupAsync(BaseViewModel viewModel);
    }
}
