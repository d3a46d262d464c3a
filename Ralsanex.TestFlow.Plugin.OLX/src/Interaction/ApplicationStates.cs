/*
 * Keeps the plugin's navigation state as plain lists, a page stack and a modal stack, along with
 * the current popup and the application mode. Each change raises PropertyChanged with one of the
 * public key strings. Navigator subscribes to these and mirrors the lists onto the Xamarin Forms
 * navigation stacks. The mode decides where requests go: in Offjob the lists are edited, in Onjob
 * modals are handed to the TestFlow view handle, and in None most calls do nothing.
 * ResetNavigationStack combines these to unwind everything back to the root page.
 */
using Easy.MessageHub;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Interaction
{
	public class ApplicationStates : NotifierObject
	{
		/// <summary>
		/// Keys raised through OnPropertyChanged and matched by Navigator; JumpToRootPage names no
		/// property and only signals a pop to root.
		/// </summary>
		public static readonly string PropertySelectedPage = "SelectedPage";
		public static readonly string PropertyJumpToRootPage = "JumpToRootPage";
		public static readonly string PropertySelectedModalPage = "SelectedModalPage";
		public static readonly string PropertyPopupPage = "CurrentPopupPage";

		public enum ApplicationMode
		{
			None,
			Offjob,
			Onjob
		}

		public enum Page
		{
			None,
			Home,
			AverageMode,
			LinkDetails,
			ElementDetails,
			DistanceUnits,
		}
		
		public enum ModalPage
		{
			None,
			DetectorView,
			DeviceSettings,
			PdfReport,
			ReportGeneration,
			WifiPassword,
			WifiSettings,
			LinkDetails,
			ElementDetails
		}

		public enum PopupPage
		{
			None,
			ForgetWifiPopup,
			WifiPasswordPopup
		}

		public ApplicationMode AppMode
		{
			get => appMode;
			// Publishes SwitchToOffJobMode on every assignment of Offjob, even when the mode was
			// already Offjob.
			set
			{
				appMode = value;
				ApplicationModeChanged();
			}
		}

		public TestFlowMobile.SDK.ITestFlowViewHandle TestFlowHandle { get; set; }

		public INavigator Navigator { get; set; }

		private readonly List<Page> activePages;
		private readonly List<ModalPage> modalPages;
		private readonly Factory factory;
		private PopupPage popupPage;
		private readonly IMessageHub messageHub;

		private ApplicationMode appMode;

		public PopupPage CurrentPopupPage
		{
			get => popupPage;
			set => this.ChangeProperty(PropertyPopupPage, value, ref popupPage);
		}

		public Page SelectedPage
		{
			// Last() throws on an empty list, so SetRootPage must run before SelectedPage,
			// PushPage, PopPage or IsCurrentPage is used.
			get => activePages.Last();
		}

		public ModalPage SelectedModalPage
		{
			get 
			{ 
				if(modalPages.Count <= 0)
				{
					return ModalPage.None;
				}
				return modalPages.Last(); 
			}
		}


		public ApplicationStates(Factory factory, IMessageHub messageHub)
		{
            this.messageHub = messageHub;
			activePages = new List<Page>();
			modalPages = new List<ModalPage>();
			this.factory = factory;
		}

		internal Xamarin.Forms.Page GetNavigationPage()
		{
			return Navigator.GetNavigationPage();
		}

		public Page[] GetPages()
		{
			return activePages.ToArray();
		}

		public int GetPageCount() => activePages.Count;


		public int GetModalPageCount() => modalPages.Count;
		

		public bool IsCurrentPage(Page page)
		{
			return SelectedPage == page;
		}

		/// <summary>
		/// Replaces the whole page stack with a single root. Passing false changes the state
		/// without telling Navigator to move the native stack.
		/// </summary>
		public void SetRootPage(Page page, bool firePropertyChanged)
		{
			activePages.Clear();
			activePages.Add(page);
			if(firePropertyChanged)
			{
				OnPropertyChanged(PropertySelectedPage);
			}
		}

		public void PushPage(Page page)
		{
			// Only the top entry is compared, so the same page can still appear deeper in the
			// stack.
			if(SelectedPage == page)
			{
				return;
			}
			activePages.Add(page);
			OnPropertyChanged(PropertySelectedPage);
		}

		public void PushModalPage(ModalPage page)
		{
			if (SelectedModalPage == page)
			{
				return;
			}
			modalPages.Add(page);
			OnPropertyChanged(PropertySelectedModalPage);
		}

		public Page PopPage()
		{
			// The root entry is never removed; popping at depth 1 returns None and raises nothing.
			if(activePages.Count <= 1)
			{
				return Page.None;
			}
			Page poppedPage = SelectedPage;
			// The last entry is removed, even if the same page appears earlier in the stack.
			activePages.RemoveAt(activePages.Count - 1);
			OnPropertyChanged(PropertySelectedPage);

			return poppedPage;
		}

		public ModalPage PopModalPage()
		{
			if(modalPages.Count == 0)
			{
				return ModalPage.None;
			}
			ModalPage poppedPage = SelectedModalPage;
			// The last entry is removed, even if the same modal page appears twice.
			modalPages.RemoveAt(modalPages.Count - 1);
			OnPropertyChanged(PropertySelectedModalPage);
			return poppedPage;
		}

		/// <summary>
		/// Raises JumpToRootPage instead of SelectedPage, so Navigator pops straight to its root
		/// rather than replaying the list.
		/// </summary>
		public void PopToRootPage()
		{
			while(activePages.Count > 1)
			{
				activePages.RemoveAt(activePages.Count - 1);
			}
			
			OnPropertyChanged(PropertyJumpToRootPage);
		}

		/// <summary>
		/// Page pushes and pops happen only in Offjob; in Onjob and None they are ignored.
		/// </summary>
		public void PushApplicationState(Page page)
		{
			if (AppMode == ApplicationMode.Offjob)
			{
				PushPage(page);
			}
		}


		public void PopApplicationState()
		{
			if (AppMode == ApplicationMode.Offjob)
			{
				PopPage();
			}
		}

		public void PushModalState(ModalPage page)
		{
			if (AppMode == ApplicationMode.Offjob)
			{
				PushModalPage(page);
			}
			else if (AppMode == ApplicationMode.Onjob)
			{
				// In Onjob the modal list is left untouched and the resolved page goes to the host
				// handle; nothing happens if no handle is set.
				if (TestFlowHandle != null)
				{
					TestFlowHandle.DisplayModalPage(factory.Resolve(page));
				}
			}
		}

		public void PopModalState()
		{
			if (AppMode == ApplicationMode.Offjob)
			{
				PopModalPage();
			}
			else if (AppMode == ApplicationMode.Onjob)
			{
				if (TestFlowHandle != null)
				{
					TestFlowHandle.CloseModalPage();
				}
			}
		}

		/// <summary>
		/// When the View is activated, reset the navigation page to avoid errors- 68306
		/// </summary>
		public void ResetNavigationStack(bool isBleStatusChanged)
		{
			// The loop waits 500 ms after each pop so the modal stack count can drop before it is
			// checked again.
			Device.BeginInvokeOnMainThread(async () =>
			{
				// Setting the popup to None makes Navigator remove any popup it is showing.
				var mainPage = GetNavigationPage();
				CurrentPopupPage = PopupPage.None;

				while (mainPage.Navigation.ModalStack.Count > 0)
				{
					// Stop once no modal can be closed from here, since the stack would never shrink.
					if ((AppMode != ApplicationMode.Offjob || modalPages.Count == 0)
						&& (AppMode != ApplicationMode.Onjob || TestFlowHandle == null))
					{
						break;
					}

					PopModalState();
					await Task.Delay(500);
				}
				
				PopToRootPage();

				// && binds tighter than ||, so DetectorView is reopened whenever the mode is
				// Offjob, and in Onjob only when isBleStatusChanged is false.
				if ((AppMode == ApplicationMode.Offjob) ||
					(AppMode == ApplicationMode.Onjob) && !isBleStatusChanged)
					PushModalState(ModalPage.DetectorView);
			});

		}

		private void ApplicationModeChanged()
		{
			if (AppMode == ApplicationMode.Offjob)
			{
				messageHub.Publish(new SwitchToOffJobMode());
			}
		}

		/// <summary>
		/// In Onjob the alert is shown on the application main page and in Offjob on the plugin's
		/// navigation page. In None no alert is shown and the task completes at once.
		/// </summary>
		public async Task DisplayAlert(string title, string message, string cancel)
		{
			if (AppMode == ApplicationMode.Onjob)
			{
				await Application.Current.MainPage.DisplayAlert(title, message, cancel);
			}else if (AppMode == ApplicationMode.Offjob)
			{
                await GetNavigationPage().DisplayAlert(title, message, cancel);
            }
		}
	}
}
