/*
 * Runs a test extension for the test currently chosen in the selected job. Changes to the current
 * test or selected page rebuild a TestManager off the UI thread: it checks extension permissions,
 * starts the test, sets the page title, and disposes the manager on any failure. The extension
 * calls back through ITestFlowTestHandle for transactions, attention requests, previous/next
 * navigation and test enumeration. Only the current manager instance is accepted as a caller.
 * While an enumerator is live, navigation and going back are blocked until the enumerator reports
 * its disposal.
 */
using System.Collections.Generic;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowMobile.SDK;
using System.ComponentModel;
using System.Threading.Tasks;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using System.Windows.Input;

namespace Ralsanex.TestFlowNG.ViewModels.Extensions
{
	public class TestExtensionViewModel : ExtensionViewModelBase<ITestFlowTestView>, ITestFlowTestHandle
	{
		public static readonly string PropertyPreviousTestCommand = "PreviousTestCommand";
		public static readonly string PropertyNextTestCommand = "NextTestCommand";
		public static readonly string PropertyExtensionInError = "ExtensionInError";

		private readonly JobsViewModel _jobsViewModel;
		private readonly GoToPreviousTestCommand _previousTestCommand;
		private readonly GoToNextTestCommand _nextTestCommand;

		/// <summary>
		/// Replaced on each refresh and set to null after a failed one. GetTestExtensionInfo then
		/// returns null and the base class skips extension actions.
		/// </summary>
		private TestManager _testManager;
		private bool _extensionInError;

		public TestExtensionViewModel(ApplicationStates appStates, TestExtensionContainer testExtensionContainer, TestFlowDialogService dialogService, JobsViewModel jobsViewModel, IUserAuthentication authentication, ServerConfigurationService configurationService, IUserPreferences userPreferences)
			: base(appStates, testExtensionContainer, dialogService, authentication, configurationService, userPreferences)
		{
			_jobsViewModel = jobsViewModel;

			var jobViewModel = _jobsViewModel.SelectedJob;
			// The commands come from the job selected when this view model is built, so
			// SelectedJob must be set by then.
			_previousTestCommand = jobViewModel.GetPreviousTestCommand();
			_nextTestCommand = jobViewModel.GetNextTestCommand();

			// The first refresh clears the context menu and runs off the UI thread; the
			// constructor does not wait for it.
			TaskRunner.Current.RunNotOnUiThread(async () => await RefreshCurrentTest(true));

			AppStates.PropertyChanged += AppStatesOnPropertyChanged;
		}

		public override void Dispose()
		{
			AppStates.PropertyChanged -= AppStatesOnPropertyChanged;
			base.Dispose();
		}
		
		private void AppStatesOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only these two properties trigger a refresh. A page change also clears the context
			// menu, while a change of current test within the page keeps the extension's menu
			// entries.
			if (e.PropertyName != ApplicationStates.PropertyCurrentTest && e.PropertyName != ApplicationStates.PropertySelectedPage)
				return;

			var clearContextMenu = e.PropertyName == ApplicationStates.PropertySelectedPage;
			TaskRunner.Current.RunNotOnUiThread(async () => await RefreshCurrentTest(clearContextMenu));
		}

		public bool ExtensionInError
		{
			get { return _extensionInError; }
			private set { ChangeProperty(PropertyExtensionInError, value, ref _extensionInError); }
		}

		/// <summary>
		/// Returns false when there is no error. Otherwise it clears the flag and pops the page
		/// that showed the failed extension.
		/// </summary>
		public bool DismissError()
		{
			if (!ExtensionInError)
				return false;

			ExtensionInError = false;
			AppStates.PopPage();

			return true;
		}

		public ICommand PreviousTestCommand => _previousTestCommand;
		public ICommand NextTestCommand => _nextTestCommand;
		protected override bool MainViewIsPage => false;
		protected override TestExtensionInfo GetTestExtensionInfo() => _testManager?.TestExtensionInfo;

		public bool GoToPreviousTest()
		{
			// Going through CanExecute means navigation is refused, returning false, while an
			// enumerator has forced the command off.
			if (!PreviousTestCommand.CanExecute(null))
				return false;

			PreviousTestCommand.Execute(null);
			return true;
		}

		public bool GoToNextTest()
		{
			if (!NextTestCommand.CanExecute(null))
				return false;

			NextTestCommand.Execute(null);
			return true;
		}

		/// <summary>
		/// There is at most one live enumerator. While it is set, both navigation commands are
		/// forced off and CanGoBack is false.
		/// </summary>
		private TestsEnumerator _enumerator;

		/// <summary>
		/// The first call creates an enumerator over the current test's category and locks
		/// navigation. Later calls return the same instance until it reports disposal.
		/// </summary>
		public IEnumerator<ITestInfo> GetTestsEnumerator()
		{
			if (_enumerator == null)
			{
				_enumerator = _jobsViewModel.SelectedJob.GetTestsEnumerator(_testManager.GetTestCategory());
				_previousTestCommand.SetCanExecuteOverride(false);
				_nextTestCommand.SetCanExecuteOverride(false);
				_enumerator.PropertyChanged += EnumeratorOnChanged;
			}

			return _enumerator;
		}

		private void EnumeratorOnChanged(object sender, PropertyChangedEventArgs e)
		{
			// Reacts only when the enumerator actually reports itself disposed. The cleanup is
			// handed to TaskRunner rather than run inside the event handler.
			if (e.PropertyName == TestsEnumerator.PropertyIsDisposed && _enumerator.IsDisposed)
				TaskRunner.Current.Run(DisposeEnumerator);
		}

		void DisposeEnumerator()
		{
			// The null guard keeps a second call harmless. Clearing the field and restoring both
			// commands re-enables navigation and going back.
			if (_enumerator == null)
				return;

			_enumerator.PropertyChanged -= EnumeratorOnChanged;
			_enumerator = null;
			_previousTestCommand.SetCanExecuteOverride(true);
			_nextTestCommand.SetCanExecuteOverride(true);
		}
		
		public ITestTransaction BeginTestTransaction(ITestInfo testInfo)
		{
			// Returns null when the caller is not the current test manager.
			if (!ValidateTestManager(testInfo))
				return null;

			return _testManager.BeginTestTransaction();
		}

		public void SetAttentionRequest(ITestInfo testInfo)
		{
			// The attention flag is set only while the user is on a page other than the in-job
			// extension, and only for the current manager.
			if (!ValidateTestManager(testInfo) || AppStates.SelectedPage == ApplicationStates.Page.InJobExtension)
				return;
			
			_testManager.TestAttentionRequest = true;
		}

		bool ValidateTestManager(ITestInfo testInfo)
		{
			// Accepts only the exact current manager instance. A null testInfo while no manager
			// exists passes the reference check but fails the cast, so it is still rejected.
			if (!ReferenceEquals(testInfo, _testManager))
				return false;

			var testManager = testInfo as TestManager;
			if (testManager == null)
				return false;

			return true;
		}

		bool InitializeTestManager()
		{
			var selectedItem = AppStates.CurrentTest;
			if (selectedItem == null)
				return false;

			// InitializeTest assigns _testManager through the out parameter. Any error other than
			// None is reported through ManageError and makes this return false.
			var error = _jobsViewModel.SelectedJob.InitializeTest(selectedItem.TestIdentifierGuid, selectedItem.TestCategoryGuid, out _testManager);
			if (error != JobViewModel.Error.None)
			{
				ManageError(error);
				return false;
			}

			return true;
		}

		async Task RefreshCurrentTest(bool clearContextMenu)
		{
			// Refreshes are ignored unless the in-job extension page is showing.
			if (AppStates.SelectedPage != ApplicationStates.Page.InJobExtension)
				return;

			// The old view is cleared first so it does not stay visible while the new test loads.
			MainView = null;

			if (clearContextMenu)
				ClearContextMenuItems();

			// Set on every failure path and on exceptions. The finally block uses it to dispose
			// and drop the manager, so a failed refresh never leaves a half-started test behind.
			var disposeExtentionInfo = false;

			try
			{
				if (!InitializeTestManager())
				{
					disposeExtentionInfo = true;
					return;
				}

				if (!ExtensionPermissionObserver.ValidateExtensionPermission(GetTestExtensionInfo().TestExtension, DialogService))
				{
					ExtensionInError = true;
					disposeExtentionInfo = true;
					return;
				}

				// The progress indicator is disposed on leaving the block, including the early
				// returns.
				using (DialogService.DisplayProgress(ResourceTestFlowMobile.GENERAL_LOADING))
				{
					if (!await _testManager.StartTest(this))
					{
						ExtensionInError = true;
						disposeExtentionInfo = true;
						ManageError(JobViewModel.Error.ExtensionInError);
						return;
					}

					var testCategory = _testManager.GetTestCategory();

					// A missing category or display name only empties the title; the started test
					// stays active.
					if (testCategory == null || string.IsNullOrEmpty(testCategory.DisplayName))
					{
						PageTitle = string.Empty;
						return;
					}

					PageTitle = testCategory.DisplayName;
				}
			}
			catch (System.Exception e)
			{
				disposeExtentionInfo = true;
				Log.LogError(this, e);
			}
			finally
			{
				if (disposeExtentionInfo)
				{
					if (_testManager != null)
						_testManager.Dispose();
					_testManager = null;
				}
			}
		}

		/// <summary>
		/// Only these two errors show a dialog, and the call waits for it to be dismissed. Other
		/// error values pass silently.
		/// </summary>
		void ManageError(JobViewModel.Error error)
		{
			switch (error)
			{
				case JobViewModel.Error.TestNotSupported:
					DialogService.ShowDialogAndWait(DialogMessage.UnsupportedTest);
					break;
				case JobViewModel.Error.ExtensionInError:
					DialogService.ShowDialogAndWait(DialogMessage.ExtensionInError);
					break;
			}
		}

		public bool CanGoBack() => _enumerator == null;
	}
}
