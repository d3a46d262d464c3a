/*
 * Ties the app lifecycle to injected services. The constructor stores them, logs any unhandled
 * exception as fatal, records the build string and then builds the GUI. Start always shows the
 * notification message. Sleep sets the sleeping flag and stamps the static SleepAt time. Resume
 * clears the flag, refreshes geolocation and shows the notification again only after a long enough
 * sleep.
 */
using Android.Content.Res;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Ralsanex.TestFlowNGMobile.App.Services;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Ralsanex.TestFlowNGMobile.App
{
    /// <summary>
    /// Cette classe représente l'application générale.
    /// </summary>
    public partial class TestFlowNgMobileApplication
    {
        public static string VersionNumber;
        public static Size ScreenSize { get; set; }
        /// <summary>
        /// Written by OnSleep and read by OnResume. Until the first sleep it holds
        /// DateTime.MinValue, so a resume before any sleep counts as a very long sleep.
        /// </summary>
        public static DateTime SleepAt { get; set; }
        /// <summary>
        /// Threshold in hours, compared with &gt;=, so a sleep of exactly six hours triggers the
        /// notification.
        /// </summary>
        private const int MAX_NOTIFICATION_HOURS = 6;

        private readonly XamarinApplication xamarinApplication;
        private readonly ApplicationStates applicationStates;
        private readonly GeolocationMonitor geolocationMonitor;
        private readonly TestFlowNotificationService testFlowNotificationService;

        public TestFlowNgMobileApplication(XamarinApplication xamarinApplication,
                                           ApplicationStates applicationStates,
                                           GeolocationMonitor geolocationMonitor,
                                           TestFlowNotificationService testFlowNotificationService)
        {
            this.InitializeComponent();
            this.xamarinApplication = xamarinApplication;
            this.applicationStates = applicationStates;
            this.geolocationMonitor = geolocationMonitor;
            this.testFlowNotificationService = testFlowNotificationService;

            AppDomain.CurrentDomain.UnhandledException += HandleExceptions;

            VersionNumber = AppInfo.BuildString;

            // The returned colour is discarded. On non-iOS platforms the call reads the resource
            // dictionary, so it has to stay after InitializeComponent.
            MainForegroundColor();

            this.xamarinApplication.InitGui();
        }

        private static void HandleExceptions(object sender, UnhandledExceptionEventArgs exceptionEventArgs)
        {
            Log.Fatal(nameof(TestFlowNgMobileApplication), exceptionEventArgs.ExceptionObject.ToString());
        }

        /// <summary>
        /// Hook appelé lorsque l'on démarre l'application
        /// </summary>
        protected override void OnStart()
        {
            testFlowNotificationService.DisplayTestFlowNotificationMessage();
        }

        /// <summary>
        /// Hook appelé lorsque l'on met l'application en veille
        /// </summary>
        protected override void OnSleep()
        {
            applicationStates.Sleeping = true;
            SleepAt = DateTime.Now;
        }

        /// <summary>
        /// Hook appelé lorsque l'on réveille l'application de une mode de veille
        /// </summary>
        protected override void OnResume()
        {
            applicationStates.Sleeping = false;
            geolocationMonitor.UpdateGeolocation();
            // Example: asleep at 22:00 and resumed at 05:00 gives 7 hours, so the message shows.
            // Resumed at 03:30 gives 5.5 hours, so nothing shows.
            var sleepingDuration = DateTime.Now - SleepAt;
            if (sleepingDuration.TotalHours >= MAX_NOTIFICATION_HOURS)
            {
                testFlowNotificationService.DisplayTestFlowNotificationMessage();
            }
        }

        public static Color MainForegroundColor()
        {
            // iOS always gets gray. Other platforms read the "MainForegroundColor" resource, and
            // the cast throws if that entry is not a Color.
            return Device.RuntimePlatform == Device.iOS ? Color.Gray : (Color)Current.Resources["MainForegroundColor"];
        }
    }
}
