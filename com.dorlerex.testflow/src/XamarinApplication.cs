/*
 * Abstract base for the platform application. Its constructor builds the dependency container in
 * an order that matters, and device-specific details are left to subclasses through abstract
 * members. After construction, InitGui starts the login check and CreateTestFlowApp assembles the
 * app object from container singletons.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Ralsanex.TestFlowNG.ViewModels.Login;
using Ralsanex.TestFlowNG.ViewModels.Services;
using Ralsanex.TestFlowNGMobile.App.Commands;
using Ralsanex.TestFlowNGMobile.App.Dialog;
using Ralsanex.TestFlowNGMobile.App.Interface;
using Ralsanex.TestFlowNGMobile.App.Services;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Services;

namespace Ralsanex.TestFlowNGMobile.App
{
    public abstract class XamarinApplication : IApplication
    {
        private static JobManagerConfigurator _configurator;

        public abstract string UniqueId { get; }
        public abstract string AppVersion { get; }
        public abstract string BuildVersion { get; }
        public abstract string ConvertToDeviceShortDateFormat(DateTime inputDateTime);
        public abstract string ConvertToDeviceTimeFormat(DateTime inputDateTime);
        public abstract void Exit();

        protected XamarinApplication(Action<IIoc> initialCoreApplication) : this(initialCoreApplication, null) { }

        /// <summary>
        /// Order matters. Logging comes first. Test extensions are searched for before
        /// Bindings.Bind. Server configuration is loaded before SynchronizationService is given its
        /// address. The caller's initialCoreApplication runs after the shared bindings and before
        /// the job-manager group.
        /// </summary>
        protected XamarinApplication(Action<IIoc> initialCoreApplication, object activity)
        {
            InitLog();

            // The as cast yields null when activity is null or not an Activity, which is what the
            // one-argument constructor passes.
            InitializerDroid.Init(activity as global::Android.App.Activity);

            var ioc = new Ioc();
            ioc.BindToSelfAsSingleton<Geolocation>();
            ioc.BindToSelfAsSingleton<GeolocationMonitor>();
            ioc.BindToSelfAsSingleton<TestFlowNotificationService>();
            ioc.BindAsSingleton<IUserPreferences, UserPreferences>();
            ioc.BindAsSingleton<IOpenMapService, OpenMapService>();
            ioc.BindToSelfAsSingleton<ViewFactory>();
            ioc.BindAsSingleton<INavigator, Services.Navigator>();

            // Overrides supply this application, the Xamarin dialog service and the platform
            // registry to Bindings.Bind.
            var overrides = new Bindings.Overrides();
            overrides.SetApplication(this);
            overrides.SetDialogService<TestFlowDialogServiceXamarin>();
            overrides.SetPlatformRegistry<XamarinRegistry>();

            ioc.BindToSelfAsSingleton<BusinessLogic.TestExtensionContainer>();
            ioc.BindToSelfAsSingleton<TestExtensionService>();
            // Extension discovery runs as soon as its service is registered, before the shared
            // bindings are applied.
            ioc.Get<TestExtensionService>().FindTestExtension();

            Bindings.Bind(ioc, overrides);

            // Load is called on the resolved service before Current.TFSWebApiAddress is read to
            // initialise synchronisation.
            ioc.Get<ServerConfigurationService>().Load();
            var serverConfigurationService = ioc.Get<ServerConfigurationService>();
            SynchronizationService.Instance.Initialize(serverConfigurationService.Current.TFSWebApiAddress);
            ioc.BindToInstanceAsSingleton(SynchronizationService.Instance);
            ioc.BindToInstanceAsSingleton(ResultFileUploadProgressService.Instance);

            ioc.BindToSelfAsSingleton<LoginModel>();

            ioc.BindAsSingleton<IExternalCommunicationService, ExternalCommunicationService>();

            ioc.BindToSelfAsSingleton<GoBackCommand>();
            ioc.BindToSelfAsSingleton<GoBackOnPopupCommand>();

            // Runs against the container after all bindings above, so the callback can resolve
            // them.
            initialCoreApplication(ioc);

            ioc.BindToSelfAsSingleton<JobManagerConfigurator>();
            _configurator = ioc.Get<JobManagerConfigurator>();
            ioc.BindToSelfAsSingleton<JobModelList>();
            // JobDownloadUploadService, IServerJobSummaryDownloader and LoginObserver use Bind or
            // BindToSelf instead of the AsSingleton forms used elsewhere.
            ioc.BindToSelf<JobDownloadUploadService>();
            ioc.BindToSelfAsSingleton<SynchronizationResolver>();
            ioc.BindToSelfAsSingleton<JobDownloadService>();
            ioc.BindToSelfAsSingleton<JobUploadService>();
            ioc.Bind<IServerJobSummaryDownloader, ServerJobSummaryDownloader>();

            ioc.BindToSelf<LoginObserver>();
        }

        /// <summary>
        /// Static, so it can also be called outside construction. It writes Info-level entries
        /// under the "App" category to the job manager client's log file path.
        /// </summary>
        public static void InitLog()
        {
            var logFile = TestFlow.JobManager.Client.Constants.LogFilePath;
            Ralsanex.Mvvm.Log.Initialize(
                new FileWriter(logFile, " ", LogLevel.Info), "App");
        }

        /// <summary>
        /// Resolves from Ioc.Instance, so it depends on the registrations the constructor made,
        /// LoginObserver among them.
        /// </summary>
        public void InitGui()
        {
            var ioc = Ioc.Instance;
            var observer = ioc.Get<LoginObserver>();
            observer.Start();

            var geo = ioc.Get<GeolocationMonitor>();
        }

        public TestFlowNgMobileApplication CreateTestFlowApp()
        {
            var ioc = Ioc.Instance;
            return new TestFlowNgMobileApplication(this,
                ioc.Get<ApplicationStates>(),
                ioc.Get<GeolocationMonitor>(),
                ioc.Get<TestFlowNotificationService>());
        }

        /// <summary>
        /// On start, decides whether the login modal must be shown.
        /// </summary>
        private class LoginObserver
        {
            private readonly LoginService _loginService;
            private readonly ApplicationStates _appStates;
            private readonly INavigator _navigator;

            public LoginObserver(LoginService loginService, ApplicationStates appStates, INavigator navigator)
            {
                _loginService = loginService;
                _appStates = appStates;
                _navigator = navigator;
            }

            public void Start()
            {
                // The navigator is started on the calling thread before the login refresh is
                // queued off the UI thread.
                _navigator.Start();
                TaskRunner.Current.RunNotOnUiThread(() =>
                {
                    _loginService.Refresh();
                    var loginModel = _loginService.LoginModel;
                    // Refresh must leave IsLoggedIn set. A null value throws ApplicationException
                    // inside the background task.
                    if (!loginModel.IsLoggedIn.HasValue)
                    {
                        throw new ApplicationException("After starting login must have a value");
                    }
                    if (!loginModel.IsLoggedIn.Value)
                    {
                        // Only a definite false pushes the login modal. A logged-in user sees no
                        // page change.
                        _appStates.PushModalPage(ApplicationStates.ModalPage.Login);
                    }
                });
            }
        }
    }
}
