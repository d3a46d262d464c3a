using System.IO;
using System.Threading;
using Android.App;
using Android.OS;
using Ralsanex.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TestFlowMobile.Tests.AndroidHost
{
    /// <summary>The phone host runs a small app built here: its screen, commands, dialogs and the 007 platform init.</summary>
    [Collection("Phone")]
    public class PhoneTests
    {
        static Page startPage;

        [Activity(MainLauncher = true)]
        public class TestActivity : FormsAppCompatActivity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Forms.Init(this, savedInstanceState);
                InitializerDroid.Init(this);
                LoadApplication(new Xamarin.Forms.Application { MainPage = startPage });
            }
        }

        class StorageObserver : PermissionObserver
        {
            public StorageObserver() : base(ApplicationPermission.Storage | ApplicationPermission.RequiredLocationPermission)
            {
            }

            public override void ShowPermissionReason()
            {
            }
        }

        static (global::AndroidHost.Phone phone, StringWriter output) Start(Page page)
        {
            startPage = page;
            var output = new StringWriter();
            var phone = new global::AndroidHost.Phone(output);
            phone.Start(typeof(TestActivity));
            return (phone, output);
        }

        [Fact]
        public void ScreenListsTheViewsAndTapRunsTheButton()
        {
            var count = new Label { Text = "Count: 0" };
            var button = new Button { Text = "Add" };
            button.Clicked += (s, e) => count.Text = "Count: 1";
            var (phone, output) = Start(new ContentPage { Title = "Counter", Content = new StackLayout { Children = { count, button } } });

            Assert.Contains("== Counter ==", phone.Screen());
            Assert.Contains("[Add]", phone.Screen());
            phone.Run("tap \"Add\"");

            Assert.Contains("Count: 1", output.ToString());
            phone.Stop();
        }

        [Fact]
        public void AlertWaitsForTheAnswerAndBackClosesModalThenApp()
        {
            var home = new ContentPage { Title = "Home" };
            string answer = null;
            var ask = new Button { Text = "Ask" };
            ask.Clicked += async (s, e) => answer = (await home.DisplayAlert("Delete", "Sure?", "Yes", "No")).ToString();
            home.Content = ask;
            var (phone, output) = Start(home);

            phone.Run("tap Ask");
            Assert.Contains("[answer] Yes", phone.Screen());
            phone.Run("answer No");
            Assert.Equal("False", answer);

            phone.Run("back");
            Assert.False(phone.Running);
            Assert.Contains("[os] app closed", output.ToString());
        }

        [Fact]
        public void PlatformInitGrantsPermissionsAndRunsUiWorkOnTheMainLooper()
        {
            var (phone, _) = Start(new ContentPage());
            var observer = new StorageObserver();

            PermissionsHandler.Current.ValidateObserverPermission(observer);
            bool onUiThread = false;
            using (var done = new ManualResetEventSlim())
            {
                TaskRunner.Current.RunOnUiThread(() => { onUiThread = Looper.MainLooper.IsCurrentThread; done.Set(); });
                done.Wait(5000);
            }

            Assert.True(observer.PermissionGranted);
            Assert.Equal(PlatformOS.Android, RunningDevice.Current.OsVersion);
            Assert.True(onUiThread);
            phone.Stop();
        }
    }
}
