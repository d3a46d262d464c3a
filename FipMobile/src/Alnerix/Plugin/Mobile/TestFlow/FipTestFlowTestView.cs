/*
 * Connects the FIP extension application to a TestFlow host, so that FIP can run as the view of
 * one TestFlow test and report its verdict, completion status and result file back to it. The
 * constructor builds the IoC container through TestFlowBindings, then registers SubjectChange to
 * receive application and modal state changes, which it turns into main-view or modal-page
 * requests on the UI thread. Enter must come before the rest: it stores the handle and test info,
 * runs one-time initialization and starts a new test. Capture, analysis and save states open a
 * test transaction. Later property changes on the current modification lead to TestCompleted,
 * which commits the transaction when the save file exists and rolls it back otherwise; Dispose
 * rolls back any transaction still open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FipMobile;
using FipMobile.ContentViews;
using FipMobile.UiNew.Controls;
using FipMobile.UiNew.Pages;
using Ralsanex.Fip.Models.Identifications;
using Ralsanex.Fip.Models.Measures;
using Ralsanex.Fip.Models.Tests;
using Ralsanex.Fip.ViewModels.Extensions;
using Ralsanex.Fip.ViewModels.Models;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowMobile.SDK;
using Xamarin.Forms;
using FipTest = Ralsanex.Fip.Models.Tests.FipTest;
using Verdict = Ralsanex.TestFlowMobile.SDK.Verdict;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    /// <summary>
    /// Fip to TestFlow view.
    /// </summary>
    public partial class FipTestFlowTestView : ITestFlowTestView, ITestFlowFipCallback
    {
        /// <summary>
        /// Source of CurrentModification and MeasureTest, whose state flags and SaveFilePath decide
        /// when a test counts as completed or cancelled.
        /// </summary>
        private readonly TestsSubject _testSubject;
        private readonly FipApp.States.ApplicationStatesSubject _applicationStates;
        private readonly FipExtensionApplication _fipExtensionApplication;
        private readonly TestFlowViewAdapater _testFlowViewAdapater;
        /// <summary>
        /// Volatile because WaitToGetFocus polls it in a loop while focus and lifecycle
        /// notifications set it from other calls.
        /// </summary>
        private volatile bool _fipExtInFocus;
        /// <summary>
        /// Set in NotifyViewShowing and cleared by the background task it starts, after the
        /// optional one-second wait.
        /// </summary>
        private volatile bool _delayStart;
        /// <summary>
        /// Starts at MinValue so the first NotifyViewShowing sees a very large elapsed time and
        /// never delays.
        /// </summary>
        private DateTime _exitTimeStamp = DateTime.MinValue;
        /// <summary>
        /// Guards the one-time work in Enter, so a later Enter reuses the already initialized
        /// extension application and preferences storage.
        /// </summary>
        private bool _initialized;
        private Ralsanex.Fip.Models.UserPreferences.IUserPreferencesStorage _userPreferencesStorage;
        /// <summary>
        /// Non-null exactly while a transaction is open: it is assigned only in
        /// StartTestTransaction and reset to null only in CompleteTransaction.
        /// </summary>
        private ITestTransaction _testTransaction;

        /// <summary>
        /// Initializes a new instance of the <see cref="FipTestFlowTestView"/> class.
        /// </summary>
        public FipTestFlowTestView()
        {
            // Must run first, because it configures the container that the following lines resolve
            // from; this instance is registered as the ITestFlowFipCallback.
            _fipExtensionApplication = TestFlowBindings.Initialize(this);
            var iocContainer = _fipExtensionApplication.Container;

            _applicationStates = iocContainer.Get<FipApp.States.ApplicationStatesSubject>();
            // From here on, every state change reaches SubjectChange with the old and new state
            // pair.
            iocContainer.Get<FipApp.States.StatesBinder>().Initialize(SubjectChange);
            _testSubject = iocContainer.Get<TestsSubject>();
            _testFlowViewAdapater = iocContainer.Get<TestFlowViewAdapater>();
        }

        /// <summary>
        /// Null before Enter and after Dispose, so every use goes through a null check, including
        /// the deferred UI-thread callbacks.
        /// </summary>
        internal ITestFlowTestHandle TestFlowHandle { get; private set; }

        internal ITestInfo TestInfo { get; private set; }

        internal bool IsDisposed { get; private set; }

        /// <inheritdoc />
        public object MainView { get; private set; }

        /// <inheritdoc />
        public void Dispose()
        {
            // A second Dispose returns at once, so the rollback and resets run only once.
            if (IsDisposed)
            {
                return;
            }

            // Rollback runs before the handle is cleared; setting IsDisposed also ends any
            // WaitToGetFocus loop still polling.
            RollbackTransaction();
            TestFlowHandle = null;
            TestInfo = null;
            IsDisposed = true;
        }

        /// <inheritdoc />
        public Task Enter(ITestFlowTestHandle handle, ITestInfo testInfo)
        {
            // Stored before SetNewTest and the view requests, because both read TestInfo and
            // TestFlowHandle.
            TestFlowHandle = handle;
            TestInfo = testInfo;

            if (!_initialized)
            {
                _fipExtensionApplication.Initialize();
                // ValidateCapture reads this storage, so it relies on Enter having run at least
                // once.
                _userPreferencesStorage = _fipExtensionApplication.Container.Get<Ralsanex.Fip.Models.UserPreferences.IUserPreferencesStorage>();
                _initialized = true;
            }

            // Has no effect while a transaction is open, so re-entering during a capture keeps the
            // test in progress.
            SetNewTest();
            EnableGeoLocation(true);

            // On first entry the view is chosen from the application state, with Measure kept and
            // anything else shown as Disconnected; later entries reuse the existing view and
            // restart the application through NotifyViewShowing.
            if (_testFlowViewAdapater.CurrentView == null)
            {
                if (_applicationStates.ApplicationState == FipApp.States.ApplicationState.Measure)
                {
                    RequestView(FipApp.States.ApplicationState.Measure);
                }
                else
                {
                    // A None state is moved to Disconnected so that the stored state matches the
                    // view requested next.
                    if (_applicationStates.ApplicationState == FipApp.States.ApplicationState.None)
                    {
                        _applicationStates.SetApplicationState(FipApp.States.ApplicationState.Disconnected);
                    }

                    RequestView(FipApp.States.ApplicationState.Disconnected);
                }
            }
            else
            {
                NotifyViewShowing();
                MainView = _testFlowViewAdapater.CurrentView;
            }

            // Lets WaitToGetFocus return and lets a resume lifecycle event restart the
            // application.
            _fipExtInFocus = true;

            return Task.CompletedTask;
        }

        private void SetNewTest()
        {
            // Returns while a transaction is open, so a test still being captured or saved is not
            // replaced by navigation.
            if (TestInfo == null || IsInTransaction())
            {
                return;
            }

            var testProperties = TestInfo.TestProperties;
            // The handler is detached before navigation and attached afterward to whatever
            // modification is then current, so it is never attached twice to one object.
            if (_testSubject.CurrentModification != null)
            {
                _testSubject.CurrentModification.PropertyChanged -= CurrentModification_PropertyChanged;
            }

            var navigateCommand = _fipExtensionApplication.Container.Get<FipApp.TestFlow.TestFlow.NavigateTestCommand>();
            var parameter = TestPropertiesConverter.Convert(testProperties);

            // Two identifications are filled from the same test and job identifiers, one as the
            // current test and one as the next test for the navigate command.
            var currentTest = FipIdentification.CreateMeasureIdentification();
            FipApp.TestFlow.TestFlow.TestFlowIdentification.SetIdentification(currentTest, testProperties.Identifiers,
                TestInfo.JobProperties.Identifiers);

            var nextTest = FipIdentification.CreateMeasureIdentification();
            FipApp.TestFlow.TestFlow.TestFlowIdentification.SetIdentification(nextTest, testProperties.Identifiers,
                TestInfo.JobProperties.Identifiers);
            // GetResultFileName is passed as a delegate, so the result path is created only when
            // the command asks for it.
            navigateCommand.Initialize(parameter, currentTest, nextTest, GetResultFileName);
            navigateCommand.Execute(null);
            if (_testSubject.CurrentModification != null)
            {
                _testSubject.CurrentModification.PropertyChanged += CurrentModification_PropertyChanged;
            }
        }

        /// <summary>
        /// Notifies that the FIP plugin is about to have focus.
        /// </summary>
        public void NotifyViewShowing()
        {
            _fipExtInFocus = true;
            // A quick return delays the restart; for example, hidden at 10.0 s and shown again at
            // 11.5 s gives 1.5 < 2, so Start waits 1000 ms first.
            _delayStart = (DateTime.UtcNow - _exitTimeStamp).TotalSeconds < 2;

            // Runs on a background task so the caller is not blocked by the sleep or by Start.
            TaskRunner.Current.Run(() =>
            {
                if (_delayStart)
                {
                    TaskRunner.Current.Sleep(1000);
                }

                _delayStart = false;
                _fipExtensionApplication.Start();
            });
        }

        /// <summary>
        /// Notifies that the FIP plugin is about to lose focus.
        /// </summary>
        public void NotifyViewHiding()
        {
            // While any modal state is active the application keeps running; it is paused only
            // when no modal is open.
            if (_applicationStates.ModalState == FipApp.States.ModalState.None)
            {
                _fipExtensionApplication.Pause();
            }

            // Read by the next NotifyViewShowing to decide whether to delay the restart.
            _exitTimeStamp = DateTime.UtcNow;
            _fipExtInFocus = false;
        }

        /// <summary>
        /// Notifies the life cycle event.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        public void NotifyLifeCycleEvent(string eventName)
        {
            // Sleep always pauses, but Resume restarts only if the plugin had focus, so a hidden
            // plugin stays paused.
            if (eventName == SDKConstants.LifeCycleEventSleep)
            {
                _fipExtensionApplication.Pause();
            }
            else if (eventName == SDKConstants.LifeCycleEventResume)
            {
                if (_fipExtInFocus)
                {
                    _fipExtensionApplication.Start();
                }
            }
        }

        /// <summary>
        /// An application-state change counts only when no modal is open; otherwise a modal change
        /// is handled. For example, Measure/None to Measure/Result opens the Result modal, and
        /// Measure/Result to Measure/None goes through ChangeModalState back to
        /// ChangeApplicationState.
        /// </summary>
        private void SubjectChange(FipApp.States.ApplicationStates oldStates, FipApp.States.ApplicationStates newStates)
        {
            var handled = true;
            var states = newStates;

            if (states.ApplicationState != oldStates.ApplicationState && states.ModalState == FipApp.States.ModalState.None)
            {
                ChangeApplicationState(states);
            }
            else if (states.ModalState != oldStates.ModalState && handled)
            {
                ChangeModalState(states);
            }
        }

        private void ChangeApplicationState(FipApp.States.ApplicationStates appState)
        {
            // With no modal active, any open TestFlow modal page is closed before the main view
            // changes.
            if (appState.ModalState == FipApp.States.ModalState.None)
            {
                ActionOnTestFlowHandle(h => h.CloseModalPage());
            }

            if (TestInfo == null)
            {
                return;
            }

            var testProperties = TestInfo.TestProperties;

            switch (appState.ApplicationState)
            {
                // Leaving for Disconnected resets a completed or in-progress test through
                // TestAgainCommand, then CancelTest records the abort before the view is shown.
                case FipApp.States.ApplicationState.Disconnected:
                    if (testProperties.Results.CompletionStatus == CompletionStatus.Completed
                    || testProperties.Results.CompletionStatus == CompletionStatus.InProgress)
                    {
                        _fipExtensionApplication.Container.Get<TestAgainCommand>().Execute(null);
                    }
                    CancelTest();
                    RequestView(appState.ApplicationState);
                    break;
                case FipApp.States.ApplicationState.ConnectionInProgress:
                    RequestView(appState.ApplicationState);
                    break;
                // LiveVideo resets a completed or in-progress test the same way, but does not
                // cancel it.
                case FipApp.States.ApplicationState.LiveVideo:
                    if (testProperties.Results.CompletionStatus == CompletionStatus.Completed
                    || testProperties.Results.CompletionStatus == CompletionStatus.InProgress)
                    {
                        _fipExtensionApplication.Container.Get<TestAgainCommand>().Execute(null);
                    }
                    RequestView(appState.ApplicationState);
                    break;
                case FipApp.States.ApplicationState.Measure:
                    RequestView(appState.ApplicationState);
                    break;
                // These three states open a transaction if none is open and mark the test Unknown
                // and InProgress before the view is shown.
                case FipApp.States.ApplicationState.AnalysisInProgress:
                case FipApp.States.ApplicationState.CaptureInProgress:
                case FipApp.States.ApplicationState.SaveInProgress:
                    StartTestTransaction();
                    RequestView(appState.ApplicationState);
                    break;
            }
        }

        private void ChangeModalState(FipApp.States.ApplicationStates appState)
        {
            switch (appState.ModalState)
            {
                case FipApp.States.ModalState.None:
                    {
                        ChangeApplicationState(appState);
                        break;
                    }
                case FipApp.States.ModalState.Advanced:
                case FipApp.States.ModalState.Preferences:
                case FipApp.States.ModalState.UserMessage:
                case FipApp.States.ModalState.TestFlowUserPrefs:
                case FipApp.States.ModalState.Identification:
                case FipApp.States.ModalState.TestConfig:
                case FipApp.States.ModalState.Result:
                    {
                        RequestModalView(appState.ModalState);
                        break;
                    }
            }
        }

        private void RequestView(FipApp.States.ApplicationState applicationState)
        {
            // Marshalled to the UI thread; the handle check sits inside because Dispose may clear
            // the handle before the callback runs.
            TaskRunner.Current.RunOnUiThread(() =>
            {
                if (TestFlowHandle == null)
                {
                    return;
                }

                Log.LogInfo(this, $"RequestView: {applicationState.ToString()}");
                // MainView is replaced before RefreshMainView, so the host reads the new view.
                MainView = _testFlowViewAdapater.GetView(applicationState);
                TestFlowHandle.RefreshMainView();
            });
        }

        private void RequestModalView(FipApp.States.ModalState modalState)
        {
            TaskRunner.Current.RunOnUiThread(() =>
            {
                if (TestFlowHandle == null)
                {
                    return;
                }

                Log.LogInfo(this, $"RequestModalView: {modalState.ToString()}");
                // The page comes from the adapter for the modal state and is shown through the
                // host handle.
                TestFlowHandle.DisplayModalPage(_testFlowViewAdapater.GetPage(modalState));
            });
        }

        private void EnableGeoLocation(bool enable)
        {
            var svc = _fipExtensionApplication.Container.Get<GeoLocationService>();
            if (enable)
            {
                svc.Start();
            }
            else
            {
                svc.Stop();
            }
        }

        /// <summary>
        /// Starts the test transaction.
        /// </summary>
        public void StartTestTransaction()
        {
            // Nothing happens without a handle; with a handle, a new transaction is begun only
            // when none is open.
            if (TestFlowHandle != null)
            {
                try
                {
                    if (_testTransaction == null)
                    {
                        _testTransaction = TestFlowHandle.BeginTestTransaction(TestInfo);
                    }
                }
                catch (Exception)
                {
                    // Already in a transaction
                }

                // FIP Summary view and values.
                SetTestResult(Verdict.Unknown, CompletionStatus.InProgress);
            }
        }

        /// <summary>
        /// Is in a transaction.
        /// </summary>
        /// <returns></returns>
        public bool IsInTransaction()
        {
            return _testTransaction != null;
        }

        /// <summary>
        /// Completes the test when saving changes state and there is a result or the state is
        /// Measure, as long as the results were not loaded from a file and saving has finished; a
        /// redo that was cancelled also completes it.
        /// </summary>
        private void CurrentModification_PropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            if (sender is TestFlowTest currentModication)
            {
                if (e.PropertyName == FipTest.PropertySaveInProgress)
                {
                    if (currentModication.HasResult() ||
                        _applicationStates.ApplicationState == FipApp.States.ApplicationState.Measure)
                    {
                        if (!_testSubject.CurrentModification.IsStateSet(
                            FipTestState.FipResultsLoadedFromFile) &&
                            !_testSubject.CurrentModification.SaveInProgress)
                        {
                            TestCompleted();
                        }
                    }
                }

                if (e.PropertyName == FipTest.PropertyRedoCancelled &&
                    currentModication.RedoCancelled)
                {
                    TestCompleted();
                }
            }
        }

        private string GetLastFilePath(TestResults testResults)
        {
            // Returns an empty string for a null or empty list, so callers can use
            // string.IsNullOrEmpty to mean no file yet.
            if (testResults.Files == null || testResults.Files.Count == 0)
            {
                return string.Empty;
            }

            return testResults.Files.Last().FilePath;
        }

        /// <summary>
        /// Writes the converted verdict unless it is NoVerdict, then, if a transaction is open,
        /// turns InProgress into Completed and commits when the save file exists or rolls back when
        /// it is missing.
        /// </summary>
        private void TestCompleted()
        {
            if (TestInfo == null)
            {
                return;
            }

            var testProperties = TestInfo.TestProperties;
            var verdict = _testSubject.CurrentModification.Result;

            if (verdict != Ralsanex.Fip.Models.Measures.Verdict.NoVerdict)
            {
                var testFlowVerdict = verdict.Convert();
                SetTestResult(testFlowVerdict, CompletionStatus.Completed);
            }

            if (_testTransaction == null)
            {
                return;
            }

            if (testProperties.Results.CompletionStatus == CompletionStatus.InProgress)
            {
                testProperties.Results.CompletionStatus = CompletionStatus.Completed;
            }

            try
            {
                if (System.IO.File.Exists(_testSubject.CurrentModification.SaveFilePath))
                {
                    // The path is appended only when it differs from the last entry, so completing
                    // twice for the same save does not list the file twice.
                    if (GetLastFilePath(testProperties.Results) != _testSubject.CurrentModification.SaveFilePath)
                    {
                        var file = new TestFile();
                        file.FilePath = _testSubject.CurrentModification.SaveFilePath;
                        testProperties.Results.Files.Add(file);
                    }

                    CommitTransaction();
                }
                else
                {
                    RollbackTransaction();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Acts only on an InProgress test, and leaves it alone while a save is running or an
        /// overwrite message is pending.
        /// </summary>
        private void CancelTest()
        {
            if (this.TestInfo == null)
            {
                return;
            }

            var testProperties = this.TestInfo.TestProperties;
            if (testProperties.Results.CompletionStatus == CompletionStatus.InProgress)
            {
                // && binds tighter than ||, so this reads as (modification present and saving) or
                // overwrite message pending.
                if (_testSubject.CurrentModification != null && _testSubject.CurrentModification.SaveInProgress ||
                    _testFlowViewAdapater.CheckIfOverwriteMessage())
                {
                    return;
                }

                // A fresh measurement is marked Aborted; results loaded from a file have their
                // redo declined and keep the Completed status.
                if (!_testSubject.MeasureTest.IsStateSet(FipTestState.FipResultsLoadedFromFile))
                {
                    SetTestResult(Verdict.Unknown, CompletionStatus.Aborted);
                }
                else if (_testSubject.MeasureTest is TestFlowTest currentTestFlowModification)
                {
                    currentTestFlowModification.ConfirmRedo(false);
                    testProperties.Results.CompletionStatus = CompletionStatus.Completed;
                }

                RollbackTransaction();
            }

        }

        private void CommitTransaction()
        {
            CompleteTransaction(x => x.Commit());
        }

        private void RollbackTransaction()
        {
            CompleteTransaction(x => x.Rollback());
        }

        /// <summary>
        /// The field is reset in finally, so even if Commit or Rollback throws, the next
        /// StartTestTransaction begins a new transaction.
        /// </summary>
        private void CompleteTransaction(Action<ITestTransaction> action)
        {
            if (_testTransaction != null)
            {
                try
                {
                    action(_testTransaction);
                }
                catch (Exception)
                {
                }
                finally
                {
                    _testTransaction = null;
                }
            }
        }

        private void SetTestResult(Verdict verdict, CompletionStatus status)
        {
            // Without test info there is nowhere to write the result, so the call does nothing.
            if (TestInfo == null)
            {
                return;
            }

            var testProperties = TestInfo.TestProperties;
            testProperties.Results.Verdict = verdict;
            testProperties.Results.CompletionStatus = status;
        }

        private string GetResultFileName()
        {
            if (TestInfo == null)
            {
                return string.Empty;
            }

            var testProperties = TestInfo.TestProperties;

            // A path is created only when the result has no file yet. The files list is then
            // replaced by one that holds the new entry. For example, the path is
            // <workspace>/<guid>.alnerix2, and without a workspace it is
            // <MyDocuments>/<JobId>/TestResults/<guid>.alnerix2.
            if (string.IsNullOrEmpty(GetLastFilePath(testProperties.Results)))
            {
                testProperties.Results.Files = new List<TestFile>();
                var file = new TestFile();

                var tempPath = TestInfo.WorkspacePath;

                if (string.IsNullOrEmpty(tempPath))
                {
                    var appPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    var jobId = TestInfo.JobProperties.JobId.ToString();
                    tempPath = System.IO.Path.Combine(appPath, jobId, "TestResults");
                }

                // The folder is created if needed, so a later save to this path has a directory to
                // write into.
                if (!System.IO.Directory.Exists(tempPath))
                {
                    System.IO.Directory.CreateDirectory(tempPath);
                }

                file.FilePath = System.IO.Path.Combine(tempPath, Guid.NewGuid().ToString()) + ".alnerix2";
                testProperties.Results.Files.Add(file);
            }

            // Either way the last file's path is returned, so repeated calls give the same path
            // until the files list changes.
            return GetLastFilePath(testProperties.Results);
        }

        /// <summary>
        /// Toasts the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Toast(string message)
        {
            ActionOnTestFlowHandle(h => h.DisplayToast(message));
        }

        /// <summary>
        /// Wait to get focus.
        /// </summary>
        /// <returns></returns>
        public bool WaitToGetFocus()
        {
            // Asks the host for attention, then blocks the calling thread, polling every 250 ms
            // until focus returns or the view is disposed; it returns false only in the disposed
            // case.
            ActionOnTestFlowHandle(h => h.SetAttentionRequest(TestInfo));
            while (!this._fipExtInFocus && !IsDisposed)
            {
                TaskRunner.Current.Sleep(250);
            }

            return !IsDisposed;
        }

        /// <summary>
        /// Validates the capture.
        /// </summary>
        /// <returns></returns>
        public bool ValidateCapture()
        {
            // In Capture or Measure, it returns the result of GoToNextTest when the test is
            // Completed and the preference is Always, or OnlyOnPass with a Pass verdict. For
            // example, OnlyOnPass with Fail returns false. In any other state it opens a
            // transaction and returns false.
            bool result = false;
            if (_applicationStates.ApplicationState == FipApp.States.ApplicationState.Capture
                 || _applicationStates.ApplicationState == FipApp.States.ApplicationState.Measure)
            {
                var navType = _userPreferencesStorage.UserPreferencesModel.AutoNavigateType;

                if (TestInfo.TestProperties.Results.CompletionStatus == CompletionStatus.Completed &&
                    (navType == Ralsanex.Fip.Models.UserPreferences.AutoNavigateType.Always
                    || (navType == Ralsanex.Fip.Models.UserPreferences.AutoNavigateType.OnlyOnPass && TestInfo.TestProperties.Results.Verdict == Verdict.Pass)))
                {
                    // Without a handle this returns default(bool), which is false.
                    return FunctionOnTestFlowHandle(h => h.GoToNextTest());
                }
            }
            else
            {
                StartTestTransaction();
            }

            return result;
        }

        /// <summary>
        /// Runs the action only when a handle is present; otherwise the call is silently skipped.
        /// </summary>
        private void ActionOnTestFlowHandle(Action<ITestFlowTestHandle> action)
        {
            if (TestFlowHandle != null)
            {
                action(TestFlowHandle);
            }
        }

        private T FunctionOnTestFlowHandle<T>(Func<ITestFlowTestHandle, T> func)
        {
            // Returns default(T) without a handle, so callers get false, null or zero instead of
            // an exception.
            return TestFlowHandle != null ? func(TestFlowHandle) : default(T);
        }
    }

    internal static class TestFlowBindings
    {
        public static FipExtensionApplication Initialize(ITestFlowFipCallback testFlowFipCallback)
        {
            // The overrides must be complete before AlnerixApi.Initialize, because the API is
            // initialized with them and the container is read from it afterward.
            var overrides = new Ralsanex.Fip.Models.BindingOverrides();
            overrides.AddUserMessageHandler<FipApp.ViewModels.UserMessageViewModel>();
            overrides.UseReadonlyIdentificationFields = true;
            overrides.AddSettingsService<FipMobile.Droid.ApplicationSettingsService>();
            overrides.AddPreferencesRepository<FipMobile.Droid.Repositories.PreferencesRepositoryAndroid>();
            Ralsanex.Fip.Api.AlnerixApi.Initialize(overrides);

            var iocContainer = Ralsanex.Fip.Api.AlnerixApi.Current.Container;

            // Bound before the locale lookup below, which resolves it right away.
            iocContainer.BindAsSingleton<FipMobile.Utilities.IDeviceInfo, FipMobile.Droid.Utilities.DeviceInfoAndroid>();

            // Takes the language part of the locale, for example "fr-CA" gives "fr"; only es and
            // fr change the resource locale, and any other language leaves the resources
            // unchanged.
            var language = iocContainer.Get<FipMobile.Utilities.IDeviceInfo>().Locale().Split('-')[0].ToLower();

            switch (language)
            {
                case "es":
                case "fr":
                    Ralsanex.Fip.Resources.Properties.Fip.FipResources.Locale = language;
                    break;
            }

            // Registered as a singleton, so the states subject and view model resolved in the view
            // constructor are the same instances the extension application uses.
            iocContainer.BindToSelfAsSingleton<FipApp.States.ApplicationStatesSubject>();
            iocContainer.BindToSelfAsSingleton<FipApp.ViewModels.FipTabViewModel>();
            var fipApp = new FipExtensionApplication(iocContainer, overrides);
            // The callback is bound to the exact instance passed in, so any resolution of
            // ITestFlowFipCallback returns that view.
            iocContainer.BindToInstanceAsSingleton<ITestFlowFipCallback>(testFlowFipCallback);

            // Bindings after this call register or replace TestFlow-specific views, commands and
            // view models on top of the mobile defaults.
            FipMobile.MobileBindings.Define(iocContainer);
            iocContainer.BindAsSingleton<UserMessageView, TestFlowUserMessageView>();
            iocContainer.BindToSelfAsSingleton<ToolbarViewModel>();

            iocContainer.BindToSelfAsSingleton<TestFlowUserPrefsCommand>();
            iocContainer.BindToSelf<TestFlowModalUserPreferencesPage>();
            iocContainer.BindToSelf<TestFlowUserPreferencesViewModel>();
            iocContainer.BindToSelf<TestFlowUserPreferencesSectionViewModel>();

            // Rebind replaces the existing bindings, so the capture button and
            // go-to-last-measurement commands resolve to their TestFlow versions.
            iocContainer.RebindAsSingleton<Ralsanex.Fip.ViewModels.Commands.FipCaptureButtonCommand, TestFlowCaptureCommand>();
            iocContainer.RebindAsSingleton<Ralsanex.Fip.ViewModels.Commands.GoToLastMeasurementCommand, TestFlowGoToLastMeasurementCommand>();
            iocContainer.BindToSelfAsSingleton<ContentViewBase>();
            iocContainer.BindToSelfAsSingleton<TestAgainCommand>();
            iocContainer.BindToSelfAsSingleton<TestFlowViewAdapater>();

            iocContainer.BindAsSingleton<Ralsanex.Fip.Models.Services.IReportService, DummyReportService>();

            return fipApp;
        }
    }

    internal class DummyReportService : Ralsanex.Fip.Models.Services.IReportService
    {
        public byte[] CreateDocument(IAlnerixMeasure measure, string filePath, bool isAlnerixSaved)
        {
            throw new NotImplementedException();
        }

        public byte[] CreateHtmlDocument(IAlnerixMeasure measure, string filePath, bool isAlnerixSaved)
        {
            throw new NotImplementedException();
        }

        public byte[] CreateMhtDocument(IAlnerixMeasure measure, string filePath, bool isAlnerixSaved)
        {
            throw new NotImplementedException();
        }

        public byte[] CreatePdfDocument(IAlnerixMeasure measure, string filePath, bool isAlnerixSaved)
        {
            throw new NotImplementedException();
        }

        public byte[] CreateXmlDocument(IAlnerixMeasure measure, string filePath, bool isAlnerixSaved)
        {
            throw new NotImplementedException();
        }
    }
}
