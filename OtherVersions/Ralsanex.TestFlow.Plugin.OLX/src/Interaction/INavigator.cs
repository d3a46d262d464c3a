/*
 * Navigation contract over three stacks: ordinary pages, modal pages and Rg.Plugins.Popup popup
 * pages. Pages are named by type, optionally with a view model instance or a delegate that
 * initialises it, and every transition is asynchronous. The navigation page is registered through
 * SetNavigationPage.
 */
using System;
using System.Threading.Tasks;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Interaction
{
    public interface INavigator
    {
        void SetNavigationPage(OlxNavigationPage olxNavigationPage);

		Xamarin.Forms.Page GetNavigationPage();

		Task PushPageAsync<TPage>() where TPage : Xamarin.Forms.Page;
		Task PushPageAsync<TPage, TViewModel>(TViewModel viewModel) where TPage : Xamarin.Forms.Page;
		Task PushPageAsync<TPage, TViewModel>(Action<TViewModel> viewModelInitDelegate) where TPage : Xamarin.Forms.Page;
		Task PopPageAsync();
		Task PopAllPagesAsync();

		Task PushModalPageAsync<TPage>() where TPage : Xamarin.Forms.Page;
		Task PushModalPageAsync<TPage, TViewModel>(TViewModel viewModel) where TPage : Xamarin.Forms.Page;
		Task PopModalPageAsync();
        /// <summary>
        /// Overload with a flag concerning the removal animation.
        /// </summary>
        Task PopModalPageAsync(bool removeAnimation);

		Task PushPopupAsync<TPopupPage>() where TPopupPage : PopupPage;
		Task PushPopupAsync<TPopupPage, TViewModel>(TViewModel viewModel) where TPopupPage : PopupPage;
		Task PushPopupAsync(PopupPage page);
		Task PushLoadingPopupAsync();

		Task PopPopupAsync(PopupPage page);
		Task PopPopupAsync<TPopupPage>() where TPopupPage : PopupPage;
		Task PopLoadingPopupAsync();
        /// <summary>
        /// Popups can also be removed by their view model rather than by page instance.
        /// </summary>
        Task PopPopupAsync(BaseViewModel viewModel);
    }
}
