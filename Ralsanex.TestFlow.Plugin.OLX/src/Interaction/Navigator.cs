/*
 * Mirrors ApplicationStates onto the real Xamarin Forms navigation. It registers itself as the
 * states' Navigator, listens for their property-change keys and, on the UI thread, pops and pushes
 * native pages, modals and Rg popups until they match the state lists. The Factory builds pages
 * either from the state enums or from a page type. The navigation page is held in a static field
 * shared by all instances, so SetNavigationPage must run before any navigation call. Alongside
 * this state-driven path, direct push and pop methods are offered, including ones that find popups
 * by type, by view model, or as the loading indicator.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using BaseViewModel = Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base.BaseViewModel;
using Ralsanex.TestFlow.Plugin.OLX.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Interaction
{
	public class Navigator : INavigator
	{
		/// <summary>
		/// Static, so the last SetNavigationPage call applies to every Navigator instance.
		/// </summary>
		private static OlxNavigationPage principalPage;
		private readonly Factory factory;
		private readonly ApplicationStates appStates;
		private PopupPage popupPage;
		/// <summary>
		/// Dereferences principalPage, so it throws while no navigation page has been set.
		/// </summary>
		private static INavigation Navigation => principalPage.Navigation;
		private readonly bool useAnimation;

		public Navigator(Factory factory, ApplicationStates appStates)
		{
			this.factory = factory;
			this.appStates = appStates;
			// The back-reference lets ApplicationStates.GetNavigationPage reach principalPage.
			this.appStates.Navigator = this;

			this.appStates.PropertyChanged += AppStatesOnPropertyChanged;
			this.useAnimation = true;
		}

		/// <summary>
		/// Throws when the page already has a binding context, so the overloads using this method
		/// need pages that the factory creates without one.
		/// </summary>
		private static void SetBindingContext(Page page, object viewModel)
		{
			if (page.BindingContext != null)
			{
				throw new Exception("The binding context of the page should be null when using this method of Navigator");
			}
			page.BindingContext = viewModel;
		}

		/// <summary>
		/// Sets the navigation page.
		/// </summary>
		/// <param name="olxNavigationPage">Olx navigation page.</param>
		public void SetNavigationPage(OlxNavigationPage olxNavigationPage)
		{
			principalPage = olxNavigationPage;
		}

		/// <summary>
		/// Gets the navigation page.
		/// </summary>
		public Page GetNavigationPage()
		{
			return principalPage;
		}

		private void AppStatesOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Each key maps to one refresh posted to the UI thread; the handler returns before
			// that refresh runs.
			if (e.PropertyName == ApplicationStates.PropertyJumpToRootPage)
			{
				TaskRunner.Current.RunOnUiThread(async () =>
				{
					await JumpToRootPage();
				});
				return;
			}

			if (e.PropertyName == ApplicationStates.PropertySelectedPage)
			{

				TaskRunner.Current.RunOnUiThread(async () =>
				{
					await SynchronizePages();
				});
				return;
			}

			if (e.PropertyName == ApplicationStates.PropertySelectedModalPage)
			{
				TaskRunner.Current.RunOnUiThread(async () =>
				{
					await RefreshModalPages();
				});
				return;
			}

			if (e.PropertyName == ApplicationStates.PropertyPopupPage)
			{
				TaskRunner.Current.RunOnUiThread(async () =>
				{
					await RefreshPopupPage();
				});
				return;
			}
		}

		private async Task JumpToRootPage()
		{
			await PopAllPagesAsync();
		}

		/// <summary>
		/// Only counts are compared. The native stack is first popped down to the state list's
		/// length, then state entries at indexes past the native stack are pushed. State [Home,
		/// LinkDetails, ElementDetails] over one native page pushes LinkDetails and then
		/// ElementDetails, and pages already present are kept whatever their type.
		/// </summary>
		private async Task SynchronizePages()
		{
			ApplicationStates.Page[] pageArray = appStates.GetPages();
			int iPage = pageArray.Length;

			await PopAllPages(iPage); // We need to clean the stack

			for(iPage = 0; iPage < pageArray.Length; iPage++)
			{
				ApplicationStates.Page statePage = pageArray[iPage];
				if(Navigation.NavigationStack.Count <= iPage)
				{
					await PushPage(statePage);
				}
			}
		}

		private async Task PushPage(ApplicationStates.Page page)
		{
			await PushPageAsync(factory.Resolve(page));
		}

		private async Task PopAllPages(int iPage)
		{
			// A count of 0 pops nothing, so an empty state list leaves the native stack as it is.
			if(iPage == 0)
			{
				return;
			}
			while(Navigation.NavigationStack.Count > iPage)
			{
				await PopPageAsync();
			} 
		}

		public Task PushPageAsync<TPage>() where TPage : Page
		{
			return Navigation.PushAsync(factory.Get<TPage>());
		}

		public Task PushPageAsync(Page page)
		{
			return Navigation.PushAsync(page);
		}

		public Task PopPageAsync()
		{
			return Navigation.PopAsync();
		}

		public Task PushPageAsync<TPage, TViewModel>(TViewModel viewModel)
			where TPage: Page
		{
			TPage page = factory.Get<TPage>();
			SetBindingContext(page, viewModel);
			return Navigation.PushAsync(page);
		}

		/// <summary>
		/// The factory-built page's existing binding context is cast to TViewModel and handed to
		/// the delegate before the push; a mismatched type throws InvalidCastException.
		/// </summary>
		public Task PushPageAsync<TPage, TViewModel>(Action<TViewModel> viewModelInitDelegate) 
			where TPage : Page
		{
			TPage page = factory.Get<TPage>();
			if(viewModelInitDelegate != null)
			{
				viewModelInitDelegate((TViewModel)page.BindingContext);
			}
			return Navigation.PushAsync(page);
		}

		public Task PopAllPagesAsync()
		{
			return Navigation.PopToRootAsync();
		}

		/// <summary>
		/// First pops native modals while they outnumber the state list, re-reading the state count
		/// each time, then pushes the state's top modal unless the native top has the same type.
		/// State [DetectorView, DeviceSettings] over native [DetectorView] pushes DeviceSettings.
		/// After PopModalPage the state has one entry, so one native modal is popped; the remaining
		/// DetectorView then matches, so nothing is pushed.
		/// </summary>
		private async Task RefreshModalPages()
		{
			int iPage = appStates.GetModalPageCount();
			while(iPage < Navigation.ModalStack.Count)
			{
				await PopModalAsync();
				iPage = appStates.GetModalPageCount();
			}

			if(iPage == 0)
			{
				return;
			}

			ApplicationStates.ModalPage page = appStates.SelectedModalPage;

			if (Navigation.ModalStack.Count > 0 && factory.IsSamePageType(page, Navigation.ModalStack.Last()))
			{
				/// Skip the page opening if the last modal page is the same as the next one
				return;
			}

			await DisplayModalPage(page);
		}

		private async Task DisplayModalPage(ApplicationStates.ModalPage page)
		{
			if(page == ApplicationStates.ModalPage.None)
			{
				return;
			}

			Page displayablePage = factory.Resolve(page);

			await PushModalAsync(displayablePage);
		}

		private async Task PopModalPage()
		{
			await PopModalPageAsync();
		}

		private Task PushModalPage(Page modalpage)
		{
			return Navigation.PushModalAsync(modalpage);
		}

		public Task PushModalPageAsync<TPage>() where TPage : Page
		{
			return Navigation.PushModalAsync(factory.Get<TPage>());
		}

		public Task PushModalPageAsync<TPage, TViewModel>(TViewModel viewModel) 
			where TPage : Page
		{
			TPage page = factory.Get<TPage>();
			SetBindingContext(page, viewModel);
			return Navigation.PushModalAsync(page);
		}

		/// <summary>
		/// Does nothing for a null page or when the same instance is already the top modal; any
		/// exception from the push is logged and not rethrown.
		/// </summary>
		public async Task PushModalAsync(Page page)
		{
			if (page == null)
				return;
            if (Navigation == null)
                return;

            try
            {
                Page lastModalPage = Navigation.ModalStack?.Reverse().FirstOrDefault();
                if (lastModalPage != page)
                {
                    await Navigation.PushModalAsync(page, useAnimation);
                }
            }
            catch (Exception ex)
            {
				Log.LogException(this, ex);
			}
        }

		public Task PopModalPageAsync()
		{
			return Navigation.PopModalAsync();
		}

		public Task PopModalPageAsync(bool removeAnimation)
		{
			return Navigation.PopModalAsync(removeAnimation);
		}

		/// <summary>
		/// Returns without popping when the modal stack is empty; exceptions are logged and not
		/// rethrown.
		/// </summary>
		public async Task PopModalAsync()
		{
			try
			{
                if (!Navigation.ModalStack.Any())
                    return;
                
                await Navigation.PopModalAsync(useAnimation);
			}
			catch (Exception ex)
			{
				Log.LogException(this, ex);
			}
		}

		/// <summary>
		/// A value other than None shows a newly resolved popup; None removes only the popup this
		/// navigator showed last.
		/// </summary>
		private async Task RefreshPopupPage()
		{
			ApplicationStates.PopupPage popupPageToDisplay = appStates.CurrentPopupPage;

			if(popupPageToDisplay != ApplicationStates.PopupPage.None)
			{
				await DisplayPopupPage(popupPageToDisplay);
			}
			else
			{
				await PopPopupPage();
			}
		}

		/// <summary>
		/// Diplays the specified page as a popup
		/// </summary>
		/// <param name="page">Page.</param>
		private async Task<bool> DisplayPopupPage(ApplicationStates.PopupPage page)
		{
			// Kept in the field so PopPopupPage can later remove this exact instance; it is null
			// when the factory result is not a PopupPage.
			popupPage = factory.Resolve(page) as PopupPage;
			
			try
			{
				await PushPopupAsync(popupPage);
			}
			catch(Exception)
			{
				// This exception appear if we press multiple times in a very short time the same button
				// that open the popup
			}
			
			// Always reports true, whether or not the push succeeded.
			return await Task.FromResult(true);
		}

		private async Task PopPopupPage()
		{
			if(popupPage == null)
			{
				return;
			}
			await PopPopupAsync(popupPage);
			// Cleared so that a second change to None does not try to remove the same popup again.
			popupPage = null;
		}


		/// <summary>
		/// Removes the specified popup
		/// </summary>
		private async Task PopPopupAsync(Func<PopupPage, bool> predicate)
		{
			// Only the first matching entry in PopupStack order is removed; when nothing matches,
			// nothing happens.
			PopupPage page = PopupNavigation.Instance.PopupStack.FirstOrDefault(predicate);
			if (page != null)
			{
				await PopPopupAsync(page);
			}
		}

		/// <summary>
		/// Pushs the popup page.
		/// </summary>
		public Task PushPopupAsync<TPopupPage>() where TPopupPage : PopupPage
		{
			return PushPopupAsync(factory.Get<TPopupPage>());
		}

		/// <summary>
		/// Pushs the popup page.
		/// </summary>
		public Task PushPopupAsync(PopupPage page)
		{
			return PopupNavigation.Instance.PushAsync(page);
		}

		/// <summary>
		/// Pops the popup page.
		/// </summary>
		public Task PopPopupAsync<TPopupPage>() where TPopupPage : PopupPage
		{
			return PopPopupAsync(popupPage => popupPage is TPopupPage);
		}


		/// <summary>
		/// Removes the given popup from the popup stack, wherever it sits in the stack.
		/// </summary>
		public async Task PopPopupAsync(PopupPage page)
		{
			await PopupNavigation.Instance.RemovePageAsync(page);
		}


		/// <summary>
		/// Pushs the popup page.
		/// </summary>
		/// <param name="viewModel">View model.</param>
		public Task PushPopupAsync<TPopupPage, TViewModel>(TViewModel viewModel) 
			where TPopupPage : PopupPage
		{
			TPopupPage page = factory.Get<TPopupPage>();
			SetBindingContext(page, viewModel);
			return PushPopupAsync(page);
		}

		public Task PushLoadingPopupAsync()
		{
			// A new LoadingPopupPage is created on each call, so repeated calls stack several of
			// them.
			return PushPopupAsync(new LoadingPopupPage());
		}

		public Task PopLoadingPopupAsync()
		{
			// Removes one loading popup per call.
			return PopPopupAsync(popupPage => popupPage is LoadingPopupPage);
		}

		public Task PopPopupAsync(BaseViewModel viewModel)
		{
			// Matches the popup whose BindingContext equals the given view model.
			return PopPopupAsync(popupPage => popupPage.BindingContext.Equals(viewModel));
		}
	}
}
