/*
 * Tracks the plugin's navigation state as two stacks of enum values, one for pages and one for
 * modal pages, plus the current popup. It raises property-change notifications so a listener can
 * carry out the actual Xamarin.Forms navigation. The ApplicationState and ModalState push and pop
 * methods route on AppMode: in Offjob they update the local stacks, while in Onjob page changes
 * are ignored and modals are built by the factory and shown through TestFlowHandle. SetRootPage
 * must run before SelectedPage, PushPage or IsCurrentPage, because those read the last list entry.
 * Setting AppMode to Offjob publishes SwitchToOffJobMode on the message hub.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlowMobile.SDK;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Navigation
	{
	public class ApplicationStates : NotifierObject
		{
		/// <summary>
		/// Property names passed to OnPropertyChanged. JumpToRootPage is raised instead of
		/// SelectedPage when the stack is cut back to its root.
		/// </summary>
		public const string PROPERTY_SELECTED_PAGE = "SelectedPage";
		public const string PROPERTY_JUMP_TO_ROOT_PAGE = "JumpToRootPage";
		public const string PROPERTY_SELECTED_MODAL_PAGE = "SelectedModalPage";
		public const string PROPERTY_POPUP_PAGE = "CurrentPopupPage";

		/// <summary>
		/// Page stack with the root first. After SetRootPage it always holds at least one entry,
		/// because PopPage and PopToRootPage never remove the last one.
		/// </summary>
		private readonly List<Page> activePages;

		private readonly Factory factory;

		private readonly IMessageHub messageHub;
		/// <summary>
		/// Modal stack, which may be empty. It changes only in Offjob mode, because Onjob modals
		/// are shown through TestFlowHandle instead.
		/// </summary>
		private readonly List<ModalPage> modalPages;

		private ApplicationMode appMode;

		private PopupPage popupPage;

		public enum ApplicationMode
			{
			None,
			Offjob,
			Onjob,
			}

		public enum Page
			{
			None,
			OpmLaunch,
			OffJobResultPage,
			}

		public enum ModalPage
			{
			None,
			DeviceSettings,
			PdfReport,
			ReportGeneration,
			MeasurementInformation,
			ManualResult,
			}

		public enum PopupPage
			{
			None,
			FirmwareWarningPopup,
			ResultDownloadFailPopup,
			InvalidCharacterWarningPopup,
			}

		public ApplicationStates(Factory factory, IMessageHub messageHub)
			{
			this.messageHub = messageHub;
			this.activePages = new List<Page>();
			this.modalPages = new List<ModalPage>();
			this.factory = factory;
			}

		public ApplicationMode AppMode
			{
			get
				{
				return appMode;
				}

			// Every assignment, even of the same value, calls ApplicationModeChanged, and no
			// property-change notification is raised.
			set
				{
				appMode = value;
				ApplicationModeChanged();
				}
			}

		/// <summary>
		///     Zugriff auf die aktuelle TestFlow Page. Wird bspw. benötigt, um einen Modal zu öffnen.
		/// </summary>
		public ITestFlowViewHandle TestFlowHandle { get; set; }

		public INavigator Navigator { get; set; }

		public PopupPage CurrentPopupPage
			{
			get
				{
				return popupPage;
				}

			set
				{
				ChangeProperty(PROPERTY_POPUP_PAGE, value, ref popupPage);
				}
			}

		/// <summary>
		/// Last() throws InvalidOperationException while the page stack is empty, that is, before
		/// SetRootPage has run.
		/// </summary>
		public Page SelectedPage
			{
			get
				{
				return activePages.Last();
				}
			}

		public ModalPage SelectedModalPage
			{
			get
				{
				if (modalPages.Count <= 0)
					{
					return ModalPage.None;
					}

				return modalPages.Last();
				}
			}

		internal Xamarin.Forms.Page GetNavigationPage()
			{
			return Navigator.GetNavigationPage();
			}

		public Page[] GetPages()
			{
			return activePages.ToArray();
			}

		public int GetPageCount()
			{
			return activePages.Count;
			}

		public int GetModalPageCount()
			{
			return modalPages.Count;
			}

		public bool IsCurrentPage(Page page)
			{
			return SelectedPage == page;
			}

		/// <summary>
		/// Replaces the whole stack with one page. Passing false sets the root without a
		/// SelectedPage notification.
		/// </summary>
		public void SetRootPage(Page page, bool firePropertyChanged)
			{
			activePages.Clear();
			activePages.Add(page);
			if (firePropertyChanged)
				{
				OnPropertyChanged(PROPERTY_SELECTED_PAGE);
				}
			}

		public void PushPage(Page page)
			{
			// Pushing the page that is already on top is ignored, so a stack of [OpmLaunch] stays
			// one entry after PushPage(OpmLaunch) and nothing is raised. A page lower in the stack
			// can still be pushed again.
			if (SelectedPage == page)
				{
				return;
				}

			activePages.Add(page);
			OnPropertyChanged(PROPERTY_SELECTED_PAGE);
			}

		public void PushModalPage(ModalPage page)
			{
			if (SelectedModalPage == page)
				{
				return;
				}

			modalPages.Add(page);
			OnPropertyChanged(PROPERTY_SELECTED_MODAL_PAGE);
			}

		public void PopPage()
			{
			// The root page is never removed, so a one-entry stack stays unchanged and no
			// notification fires.
			if (activePages.Count <= 1)
				{
				return;
				}

			activePages.RemoveAt(activePages.Count - 1);
			OnPropertyChanged(PROPERTY_SELECTED_PAGE);
			}

		public void PopModalPage()
			{
			if (modalPages.Count == 0)
				{
				return;
				}

			modalPages.RemoveAt(modalPages.Count - 1);
			OnPropertyChanged(PROPERTY_SELECTED_MODAL_PAGE);
			}

		public void PopToRootPage()
			{
			if (activePages.Count <= 1)
				{
				return;
				}

			// Removes every entry above the root and then raises a single JumpToRootPage
			// notification, not one SelectedPage per removed page.
			while (activePages.Count > 1)
				{
				activePages.RemoveAt(activePages.Count - 1);
				}

			OnPropertyChanged(PROPERTY_JUMP_TO_ROOT_PAGE);
			}

		/// <summary>
		///     Application Mode entscheidet ob "außerhalb" oder "wärend" TestFlow navigiert wird. Diese Methode hängt nicht
		///     wärend eines TestFlow-Prozess eine Seite an den Stack an (die vom User nicht beachtet wird), da der User
		///     das Resultat dann zwar bestätigen kann aber auch sieht, dass das bisschen dahinter weiter läuft.
		/// </summary>
		public void PushApplicationState(Page page)
			{
			// In Onjob or None mode nothing is pushed.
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
			else if (AppMode == ApplicationMode.Onjob && TestFlowHandle != null)
				{
				TestFlowHandle.DisplayModalPage(factory.Resolve(page));
				}
			}

		public void PopModalState()
			{
			if (AppMode == ApplicationMode.Offjob)
				{
				PopModalPage();
				}
			else if (AppMode == ApplicationMode.Onjob && TestFlowHandle != null)
				{
				TestFlowHandle.CloseModalPage();
				}
			}

		/// <summary>
		///     Alle offenen Seiten werden geschlossen.
		/// </summary>
		public void ResetNavigationStack()
			{
			// Runs on the UI thread because it reads and changes Xamarin.Forms navigation. The
			// method returns before the reset has finished.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
				{
					var mainPage = GetNavigationPage();
					CurrentPopupPage = PopupPage.None;
					// Closes one modal per pass and waits 500 ms so the navigation layer can
					// remove it from ModalStack before the count is checked again.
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

					// Runs after the modal loop, so the page stack is cut back only once the
					// modals are closed or can no longer be closed from here.
					PopToRootPage();
				});
			}

		private void ApplicationModeChanged()
			{
			if (AppMode == ApplicationMode.Offjob)
				{
				messageHub.Publish(new SwitchToOffJobMode());
				}
			}

		public async Task DisplayAlert(string title, string message, string cancel)
			{
			// Onjob alerts go to the application's main page and Offjob alerts to the plugin's
			// navigation page. In None mode no alert is shown and the task completes at once.
			if (AppMode == ApplicationMode.Onjob)
				{
				await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, cancel);
				}
			else if (AppMode == ApplicationMode.Offjob)
				{
				await GetNavigationPage().DisplayAlert(title, message, cancel);
				}
			}

		public async Task<bool> DisplayUserResponseAlert(string title, string message, string confirm, string cancel)
			{
			if (AppMode == ApplicationMode.Onjob)
				{
				return await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, confirm, cancel);
				}

			if (AppMode == ApplicationMode.Offjob)
				{
				return await GetNavigationPage().DisplayAlert(title, message, confirm, cancel);
				}

			// Returns false, as if the user had cancelled, when AppMode is None.
			return false;
			}
		}
	}
