using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Alnerix.Plugin.Mobile.TestFlow;
using Android.App;
using Android.OS;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowMobile.SDK;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TestFlowMobile.Tests.Fip
{
    /// <summary>
    /// Runs the FIP test view on the phone stand-in the way the host does: one page shows the view
    /// of the extension, modal pages go on top of it, and each transaction is recorded.
    /// </summary>
    public sealed class FipHost : ITestFlowTestHandle, ITestInfo, IDisposable
    {
        /// <summary>
        /// Set by Start and read in FipActivity.OnCreate, because the phone creates the activity
        /// from its type alone and cannot pass it a host. A second Start overwrites it, so only one
        /// host can be running at a time.
        /// </summary>
        private static FipHost current;

        public FipHost(string testName = "Connector 1")
        {
            Workspace = Path.Combine(Path.GetTempPath(), "fip-tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(Workspace);
            // A new job id, one job identifier Site = North and today's date. The identification
            // page test looks for these values.
            JobProperties = new JobProperties(Guid.NewGuid(), new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Site", "North") }, DateTime.Today);
            // The verdict and status start unknown and not done, with an empty file list. The view
            // fills these in, and the tests read them back through TestProperties.
            TestProperties = new TestProperties
            {
                UniqueId = Guid.NewGuid(),
                DisplayName = testName,
                TestType = new TestType("ALNERIX2"),
                Identifiers = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Fiber", "12") },
                Results = new TestResults { CompletionStatus = CompletionStatus.NotDone, Verdict = Verdict.Unknown, Files = new List<TestFile>() }
            };
            Page = new ContentPage { Title = testName };
            Output = new StringWriter();
            // The phone logs to Output, and WaitFor appends that log to its failure message.
            Phone = new global::AndroidHost.Phone(Output);
        }

        public global::AndroidHost.Phone Phone { get; }
        public StringWriter Output { get; }
        public ContentPage Page { get; }
        public string Workspace { get; }
        public ITestFlowTestView View { get; private set; }
        public List<string> Transactions { get; } = new List<string>();
        public List<string> Toasts { get; } = new List<string>();
        public JobProperties JobProperties { get; }
        public TestProperties TestProperties { get; }
        public string WorkspacePath => Workspace;

        [Activity(MainLauncher = true)]
        public class FipActivity : FormsAppCompatActivity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Forms.Init(this, savedInstanceState);
                InitializerDroid.Init(this);
                // current.Page must be set before Phone.Start, since RefreshMainView and the modal
                // calls all act on this page.
                LoadApplication(new Xamarin.Forms.Application { MainPage = new NavigationPage(current.Page) });
            }
        }

        /// <summary>
        /// Starts the phone, gets the test view from the extension and enters the test.
        /// </summary>
        public FipHost Start()
        {
            // Must come before Phone.Start, because OnCreate reads it.
            current = this;
            Phone.Start(typeof(FipActivity));
            View = new FIPTestExtension().GetTestView();
            // The host passes itself both as the handle and as the test info.
            RunOnUi(() =>
            {
                View.Enter(this, this);
                View.NotifyViewShowing();
            });
            return this;
        }

        /// <summary>
        /// Taken from the API's static Current rather than from this host. Tests that change
        /// settings through it set them back at their end.
        /// </summary>
        public Ralsanex.Mvvm.IIoc Container => Ralsanex.Fip.Api.AlnerixApi.Current.Container;

        /// <summary>
        /// The host leaves the test and comes back to it: the view is disposed and a new one enters.
        /// </summary>
        public void ReenterTest()
        {
            RunOnUi(() =>
            {
                // The old view is disposed before the new one enters, all in one UI call. The page
                // stays, so the new view's RefreshMainView replaces its content.
                View.Dispose();
                View = new FIPTestExtension().GetTestView();
                View.Enter(this, this);
                View.NotifyViewShowing();
            });
        }

        /// <summary>
        /// Connects the simulated probe and waits for the live video.
        /// </summary>
        public FipHost Connect()
        {
            // The simulated probe must be listed before Connect is tapped, and the Capture button
            // appearing marks the live video.
            WaitFor("FIP simulated probe");
            Phone.Run("tap \"Connect\"");
            WaitFor("[Capture]");
            return this;
        }

        public void RunOnUi(Action action)
        {
            using (var done = new ManualResetEventSlim())
            {
                // The finally sets the event even when the action throws, so the wait does not
                // always run its full 10 seconds. Any exception stays on the UI thread.
                Device.BeginInvokeOnMainThread(() => { try { action(); } finally { done.Set(); } });
                // The result of the wait is not checked, so after 10 seconds the call goes on
                // whether or not the action has finished.
                done.Wait(10000);
            }
            Phone.WaitIdle();
        }

        /// <summary>
        /// Waits until the screen shows the text, and returns the screen.
        /// </summary>
        public string WaitFor(string text, int timeoutMs = 15000)
        {
            var watch = Stopwatch.StartNew();
            string screen;
            // Polls every 200 ms until the text appears or the time is up; the default of 15000 ms
            // allows about 75 polls. The last screen read is asserted, so a timeout fails the test
            // with that screen and the phone log.
            while (!(screen = Phone.Screen()).Contains(text) && watch.ElapsedMilliseconds < timeoutMs)
                Thread.Sleep(200);
            Assert.True(screen.Contains(text), "'" + text + "' not on the screen:\n" + screen + "\n" + Output);
            return screen;
        }

        public void Dispose()
        {
            // View is still null when Start was never called.
            View?.Dispose();
            Phone.Stop();
        }

        public bool RefreshMainView()
        {
            // The as cast gives null when MainView is not a Forms View, which blanks the page. The
            // method reports true either way.
            Page.Content = View?.MainView as Xamarin.Forms.View;
            return true;
        }

        public void DisplayToast(string toast) => Toasts.Add(toast);

        public bool DisplayModalPage(object modalPage)
        {
            // The push is not awaited, and any non-null object counts as shown even when it is not
            // a Forms page.
            if (modalPage is Xamarin.Forms.Page page)
                Page.Navigation.PushModalAsync(page);
            return modalPage != null;
        }

        public bool CloseModalPage()
        {
            // Pops only when a modal is open, so a close with nothing open does nothing, yet it
            // still returns true.
            if (Page.Navigation.ModalStack.Count > 0)
                Page.Navigation.PopModalAsync();
            return true;
        }

        /// <summary>
        /// These handle members give fixed answers: no tokens, no information and no previous test.
        /// </summary>
        public bool AddContextMenuCommand(string commandText, System.Windows.Input.ICommand command) => true;
        public bool RemoveContextMenuCommand(System.Windows.Input.ICommand command) => true;
        public string TestFlowAuthenticationToken => null;
        public string FmsAuthenticationToken => null;
        public string GetTestFlowInformation(TestFlowInformation information) => null;
        public bool GoToPreviousTest() => false;
        /// <summary>
        /// Records "next" but returns false, so the view stays on this test. The auto-navigation
        /// tests rely on this to see further captures.
        /// </summary>
        public bool GoToNextTest() { Transactions.Add("next"); return false; }
        public void SetAttentionRequest(ITestInfo testInfo) { }
        /// <summary>
        /// The test list holds only this host.
        /// </summary>
        public IEnumerator<ITestInfo> GetTestsEnumerator() => new List<ITestInfo> { this }.GetEnumerator();

        public ITestTransaction BeginTestTransaction(ITestInfo testInfo)
        {
            Transactions.Add("begin");
            // Each begin gets its own Transaction. Commit and rollback append to the same list,
            // giving sequences such as begin, commit.
            return new Transaction(this);
        }

        private class Transaction : ITestTransaction
        {
            private readonly FipHost _host;
            public Transaction(FipHost host) { _host = host; }
            /// <summary>
            /// Always this host's test id, whichever test info was passed to BeginTestTransaction.
            /// </summary>
            public Guid TestUniqueId => _host.TestProperties.UniqueId;
            public void Commit() => _host.Transactions.Add("commit");
            public void Rollback() => _host.Transactions.Add("rollback");
        }
    }
}
