/*
 * Hosts a test flow extension inside the app by holding the services it needs and answering its
 * ITestFlowHandle queries: login and FMS tokens, server addresses, preferences and report mode.
 * MainView, ModalPage, PageTitle and ContextMenuItems are change-notifying properties that the UI
 * binds to and that the extension changes through the handle methods. Subclasses supply the
 * extension's info through GetTestExtensionInfo and decide through MainViewIsPage whether modal
 * pages are allowed. Changes to the sleeping, location and exit flags in ApplicationStates are
 * turned into lifecycle event strings and passed to the extension's current view. The generic
 * subclass adds a typed View built from the same info.
 */
using System;
using System.Collections.Generic;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.BusinessLogic.SDK;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Ralsanex.TestFlowNG.ViewModels.Extensions
{
	public abstract class ExtensionViewModelBase : BaseViewModel, ITestFlowHandle
	{
		/// <summary>
		/// Returned by GetSelectedReportMethod when SelectedReportGeneration is queried.
		/// </summary>
		private const string LOCAL = "Local";
		private const string CLOUD = "Cloud";

		/// <summary>
		/// Property names raised through ChangeProperty or OnPropertyChanged, so bindings can tell
		/// which property changed.
		/// </summary>
		public static readonly string PropertyMainView = "MainView";
		public static readonly string PropertyModalPage = "ModalPage";
		public static readonly string PropertyPageTitle = "PageTitle";
		public static readonly string PropertyContextMenuItems = "ContextMenuItems";

		private object _mainView;
		private object _modalPage;
		private string _pageTitle;

		protected readonly ApplicationStates AppStates;
		protected readonly TestExtensionContainer TestExtensionContainer;
		protected readonly TestFlowDialogService DialogService;
		protected readonly IUserAuthentication Authentication;
		protected readonly ServerConfigurationService ConfigurationService;
		protected readonly IUserPreferences UserPreferences;

		/// <summary>
		/// When true, DisplayModalPage and CloseModalPage refuse and return false without touching
		/// ModalPage.
		/// </summary>
		protected abstract bool MainViewIsPage { get; }

		/// <summary>
		/// DoActionOnCurrentExtension treats a null result as "no extension" and skips its action.
		/// </summary>
		protected abstract TestExtensionInfo GetTestExtensionInfo();

		protected ExtensionViewModelBase(ApplicationStates appStates, TestExtensionContainer testExtensionContainer, TestFlowDialogService dialogService, IUserAuthentication authentication, ServerConfigurationService configurationService, IUserPreferences userPreferences)
		{
			AppStates = appStates;
			TestExtensionContainer = testExtensionContainer;
			DialogService = dialogService;
			Authentication = authentication;
			ConfigurationService = configurationService;
			UserPreferences = userPreferences;

			// The list is created once and its setter is private, so it is never replaced. It
			// raises no events of its own, so each mutating method below raises
			// PropertyContextMenuItems by hand.
			ContextMenuItems = new List<KeyValuePair<string, ICommand>>();

			// Subscribing here is what routes sleep, location and exit-flag changes to
			// AppStatesOnPropertyChanged.
			AppStates.PropertyChanged += AppStatesOnPropertyChanged;
		}

		public object ModalPage
		{
			get { return _modalPage; }
			protected set { ChangeProperty(PropertyModalPage, value, ref _modalPage); }
		}

		public object MainView
		{
			get { return _mainView; }
			protected set { ChangeProperty(PropertyMainView, value, ref _mainView); }
		}

		public string PageTitle
		{
			get { return _pageTitle; }
			protected set { ChangeProperty(PropertyPageTitle, value, ref _pageTitle); }
		}

		public List<KeyValuePair<string, ICommand>> ContextMenuItems { get; private set; }

		public void NotifyViewShowing()
		{
			DoActionOnCurrentExtension(x => x.NotifyViewShowing());
		}

		public void NotifyViewHiding()
		{
			DoActionOnCurrentExtension(x => x.NotifyViewHiding());
		}

		/// <summary>
		/// Turns each watched flag into an event string. Sleeping true sends "Sleep" and false
		/// sends "Resume". LocationEnabled true sends "LocationON". ExitFromOnJobExtension true
		/// sends "OnJobExtensionOFF" and false sends "OnJobExtensionON", and the off-job flag works
		/// the same way. Any other property name is ignored.
		/// </summary>
		private void AppStatesOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == ApplicationStates.PropertySleeping)
			{
				var lifeCycleEvent = AppStates.Sleeping ? "Sleep" : "Resume";
				DoActionOnCurrentExtension(x => x.NotifyLifeCycleEvent(lifeCycleEvent));
			}
			else if (e.PropertyName == ApplicationStates.PropertyLocationEnabled)
			{
				var locationEvent = AppStates.LocationEnabled ? "LocationON" : "LocationOFF";
				DoActionOnCurrentExtension(x => x.NotifyLifeCycleEvent(locationEvent));
			}
			else if (e.PropertyName == ApplicationStates.PropertyExitFromOnJobExtension)
			{
				var exitFromOnJobExtensionEvent = AppStates.ExitFromOnJobExtension ? "OnJobExtensionOFF" : "OnJobExtensionON";
				DoActionOnCurrentExtension(x => x.NotifyLifeCycleEvent(exitFromOnJobExtensionEvent));
			}
			else if (e.PropertyName == ApplicationStates.PropertyExitFromOffJobExtension)
			{
				var exitFromOffJobExtensionEvent = AppStates.ExitFromOffJobExtension ? "OffJobExtensionOFF" : "OffJobExtensionON";
				DoActionOnCurrentExtension(x => x.NotifyLifeCycleEvent(exitFromOffJobExtensionEvent));
			}
		}

		/// <summary>
		/// A logged-in user always gets Cloud. Otherwise the LocalReport preference picks Local
		/// (true) or Cloud (false).
		/// </summary>
		private string GetSelectedReportMethod()
		{
			if (Authentication.IsLoggedIn())
				return CLOUD;

			return UserPreferences.LocalReport ? LOCAL : CLOUD;
		}

		/// <summary>
		/// Runs the action synchronously on the caller's thread. It does nothing when there is no
		/// extension info or when the info has no view yet.
		/// </summary>
		protected void DoActionOnCurrentExtension(System.Action<ITestFlowView> action)
		{
			var testExtensionInfo = GetTestExtensionInfo();
			if (testExtensionInfo == null)
				return;

			var testFlowView = testExtensionInfo.TestFlowView;
			if (testFlowView != null)
				action.Invoke(testFlowView);
		}

		public string TestFlowAuthenticationToken
		{
			get
			{
				// No logged-in user gives null, not an empty string.
				if (Authentication.CurrentLoginUser == null)
					return null;
				return Authentication.CurrentLoginUser.IAMToken;
			}
		}

		public string FmsAuthenticationToken
		{
			get
			{
				// Returns an empty string when the extension does not declare FmsAuthentication.
				// Otherwise it reads the process-wide FMS token at call time.
				if (!GetTestExtensionInfo().SupportFeature(SupportedFeature.FmsAuthentication))
					return string.Empty;

				return FmsAuthentication.Current.FmsAccessToken;
			}
		}

		/// <summary>
		/// Addresses and the environment name come from ConfigurationService.Current on each call,
		/// so a switched environment is reflected at once. Enum values not listed return an empty
		/// string.
		/// </summary>
		public string GetTestFlowInformation(TestFlowInformation information)
		{
			switch (information)	
			{
				case TestFlowInformation.IAMServerAddress:
					return ConfigurationService.Current.IAMServerAddress;
				case TestFlowInformation.TFSWebApiAddress:
					return ConfigurationService.Current.TFSWebApiAddress;
				case TestFlowInformation.TAndMServerAddress:
					return ConfigurationService.Current.TMServerAddress;
				case TestFlowInformation.TAndMMeasurementServerAddress:
					return ConfigurationService.Current.TMMeasurementServerAddress;
				case TestFlowInformation.TAndMReportingServerAddress:
					return ConfigurationService.Current.TMReportingServerAddress;
				case TestFlowInformation.EnvironmentName:
					return ConfigurationService.Current.Name;
				case TestFlowInformation.SelectedDistanceUnit:
					return UserPreferences.DistanceUnit;
				case TestFlowInformation.CurrentExtensionName:
					return AppStates.CurrentExtensionName;
				case TestFlowInformation.SelectedReportGeneration:
					return GetSelectedReportMethod();
				default:
					return string.Empty;
			}
		}

		public virtual void DisplayToast(string toast)
		{
			DialogService.ShowToast(toast);
		}

		/// <summary>
		/// Setting ModalPage raises its change notification, and that is what lets the UI show the
		/// page. It is refused when the main view is itself a page.
		/// </summary>
		public virtual bool DisplayModalPage(object modalPage)
		{
			if (MainViewIsPage)
				return false;

			ModalPage = modalPage;
			return true;
		}

		public virtual bool CloseModalPage()
		{
			if (MainViewIsPage)
				return false;

			ModalPage = null;
			return true;
		}

		/// <summary>
		/// Copies the extension view's MainView into this view model. It returns false, leaving
		/// MainView unchanged, when the view is not yet set.
		/// </summary>
		public virtual bool RefreshMainView()
		{
			var view = GetTestExtensionInfo().TestFlowView;
			if (view == null)
				return false;

			MainView = view.MainView;
			return true;
		}

		/// <summary>
		/// Menu entries are unique by text: adding "Export" a second time, even with a different
		/// command, returns false and leaves the list as it was.
		/// </summary>
		public virtual bool AddContextMenuCommand(string commandText, ICommand command)
		{
			if (ContextMenuItems.Any(kvp => kvp.Key == commandText))
				return false;

			ContextMenuItems.Add(new KeyValuePair<string, ICommand>(commandText, command));

			OnPropertyChanged(PropertyContextMenuItems);
			return true;
		}

		/// <summary>
		/// Entries are found by command reference, not by text. The first pair holding the command
		/// is removed, and because KeyValuePair compares by value the rebuilt pair matches it.
		/// </summary>
		public virtual bool RemoveContextMenuCommand(ICommand command)
		{
			if (ContextMenuItems.All(kvp => kvp.Value != command))
				return false;

			var pair = ContextMenuItems.First(x => x.Value == command);
			ContextMenuItems.Remove(new KeyValuePair<string, ICommand>(pair.Key, pair.Value));

			OnPropertyChanged(PropertyContextMenuItems);
			return true;
		}

		/// <summary>
		/// Raises the notification even when the list was already empty.
		/// </summary>
		public void ClearContextMenuItems()
		{
			ContextMenuItems.Clear();

			OnPropertyChanged(PropertyContextMenuItems);
		}

		/// <summary>
		/// Stores the extension and its view in the info first, then publishes the view's MainView
		/// so the UI gets it.
		/// </summary>
		public void Initialize(TestExtensionProxy extension, TestFlowToolViewProxy view)
		{
			GetTestExtensionInfo().Initialize(extension, view);
			MainView = view.MainView;
		}
	}

	public abstract class ExtensionViewModelBase<TView> : ExtensionViewModelBase
		where TView : ITestFlowView
	{
		/// <summary>
		/// Cast again on each access, so it follows whatever view the info currently holds.
		/// </summary>
		protected TView View => (TView) GetTestExtensionInfo().TestFlowView;

		protected ExtensionViewModelBase(ApplicationStates appStates, TestExtensionContainer testExtensionContainer, TestFlowDialogService dialogService, IUserAuthentication authentication, ServerConfigurationService configurationService, IUserPreferences userPreferences)
			: base(appStates, testExtensionContainer, dialogService, authentication, configurationService, userPreferences)
		{}
	}
}
