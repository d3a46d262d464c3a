using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Android.App;
using Android.OS;
using Microsoft.AspNetCore.Builder;
using Ralsanex.TestFlow.Plugin.OLX;
using Ralsanex.TestFlowMobile.SDK;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TestFlowMobile.Tests.OlxPlugin
{
    /// <summary>
    /// The OLX extension as the host joins it (created like 003's TestExtensionService creates it), its tool view shown
    /// as the phone's page and entered with a tool handle; the stand-in servers with the OX1 simulator run on a free
    /// 127.0.0.1 port over a temporary data folder.
    /// </summary>
    public sealed class OlxPluginHost : IDisposable
    {
        public static OlxPluginHost Current { get; private set; }

        public OLXTestExtension Extension { get; private set; }
        public ITestFlowToolView ToolView { get; private set; }
        public Handle ToolHandle { get; } = new Handle();
        public StringWriter Output { get; } = new StringWriter();
        /// <summary>The phone's writer on <see cref="Output"/>: each write holds its lock, which a read takes too.</summary>
        private readonly TextWriter printer;
        public global::AndroidHost.Phone Phone { get; }
        public string DataFolder { get; }
        public string Url { get; }
        private readonly WebApplication servers;

        [Activity(MainLauncher = true)]
        public class OlxActivity : FormsAppCompatActivity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Forms.Init(this, savedInstanceState);
                Ralsanex.Mvvm.InitializerXamarin.Init();
                Current.Extension = (OLXTestExtension)Activator.CreateInstance(typeof(OLXTestExtension));
                Current.ToolView = Current.Extension.GetToolView();
                LoadApplication(new Xamarin.Forms.Application { MainPage = new ContentPage() });
            }
        }

        public OlxPluginHost()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "olx-plugin-tests-" + Guid.NewGuid().ToString("N"));
            Url = $"http://127.0.0.1:{TestFlowMobile.Tests.JobManager.JobManagerFixture.FreePort()}";
            servers = Servers.StubServers.Create(Url, Path.Combine(DataFolder, "servers"));
            PrepareInstrument(Path.Combine(DataFolder, "servers", "ox1", "SIMOX1-0001", "records.json"));
            servers.StartAsync().GetAwaiter().GetResult();
            System.Environment.SetEnvironmentVariable("OX1_SIMULATOR_URL", Url);
            if (System.Environment.GetEnvironmentVariable("TESTFLOW_APP_DATA") == null)
                System.Environment.SetEnvironmentVariable("TESTFLOW_APP_DATA", Path.Combine(Path.GetTempPath(), "olx-plugin-app-" + Guid.NewGuid().ToString("N")));
            ToolHandle.Information[TestFlowInformation.TFSWebApiAddress] = Url;
            ToolHandle.Information[TestFlowInformation.TAndMReportingServerAddress] = Url;
            ToolHandle.TestFlowAuthenticationToken = SignIn();
            Current = this;
            Phone = new global::AndroidHost.Phone(printer = TextWriter.Synchronized(Output));
            Phone.Start(typeof(OlxActivity));
        }

        public const string JobId = "9a1d2e3f-4b5c-4d6e-8f70-1a2b3c4d5e6f";
        public static readonly Guid OlxTestId = new Guid("5d2c7a10-3e4b-4f6a-9b8c-0d1e2f3a4b5c");

        /// <summary>
        /// The simulated OX1 gets a second off-job measurement (to step between two) and its job measurement is
        /// taken for the OLX test of the job below.
        /// </summary>
        private static void PrepareInstrument(string recordsFile)
        {
            var records = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(recordsFile));
            var second = (Newtonsoft.Json.Linq.JObject)records[0].DeepClone();
            second["Id"] = records.Count + 1;
            second["Name"] = "Feeder A-13";
            second["ResultId"] = "7c1d2e3f-4a5b-4c6d-8e9f-0a1b2c3d4e5f";
            second["Timestamp"] = "2026-12-03T10:00:00Z";
            records.Add(second);
            records[1]["TestId"] = OlxTestId.ToString();
            File.WriteAllText(recordsFile, records.ToString());
        }

        private bool simulatorOn;

        /// <summary>
        /// Shows the tool as the side-menu tool opens it; when the connect page comes up, switches the simulator on
        /// (five taps on its header) once and connects to the simulated OX1. Returns the measurement list.
        /// </summary>
        public string OpenToolConnected()
        {
            if (Xamarin.Forms.Application.Current.MainPage != ToolView.MainView)
                ShowView(ToolView.MainView, () => ToolView.Enter(ToolHandle));
            var screen = WaitUntil(text => text.Contains("DetectorViewPage") || text.Contains("Feeder A-12") || text.Contains("[CONNECT]"));
            // A minute in all: each wait below gets what is left of it.
            var until = DateTime.UtcNow.AddSeconds(60);
            int left() => Math.Max(1, (int)(until - DateTime.UtcNow).TotalSeconds);
            while (DateTime.UtcNow < until)
            {
                if (screen.Contains("== Optical Explorer ==") && screen.Contains("Feeder A-12"))
                    return screen;
                if (screen.Contains("DetectorViewPage") && !simulatorOn)
                {
                    // The header counts taps no more than 500 ms apart, and the phone settles after each of its
                    // commands: the five taps go in one go, as a finger makes them.
                    OnUi(() =>
                    {
                        var page = Xamarin.Forms.Application.Current.MainPage;
                        var header = Find<Label>(page.Navigation.ModalStack.LastOrDefault() ?? page, label => label.Text == "OPTICAL EXPLORER (OX1)");
                        for (int tap = 0; tap < 5; tap++)
                            foreach (var recognizer in header.GestureRecognizers.OfType<TapGestureRecognizer>())
                                recognizer.SendTapped(header);
                    });
                    // The tool shows the alert once the connect page is closed.
                    Run("tap 2");
                    WaitFor("Simulator enabled: True", left());
                    screen = Run("answer \"OK\"");
                    simulatorOn = true;
                }
                else if (screen.Contains("DetectorViewPage"))
                {
                    WaitFor("SIMOX1-0001", left());
                    Run("tap \"SIMOX1-0001\"");
                    screen = WaitFor("Feeder A-12", left());
                }
                else if (screen.Contains("[CONNECT]"))
                    screen = Run("tap \"CONNECT\"");
                else
                    screen = Run("back");
            }
            Assert.Fail("The tool did not connect to SIMOX1-0001:\n" + screen);
            return screen;
        }

        private static T Find<T>(Element element, Func<T, bool> match) where T : Element =>
            element is T found && match(found) ? found
            : ((IElementController)element).LogicalChildren.Select(child => Find(child, match)).FirstOrDefault(found => found != null);

        /// <summary>Shows the job's OLX test "Drop B-3 link" as the job's grid opens it: its test view entered with a handle of its own.</summary>
        public (TestHandle handle, TestInfo test) ShowJobTest()
        {
            var handle = new TestHandle();
            var test = new TestInfo
            {
                JobProperties = new JobProperties(new Guid(JobId), new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Job", "Drop survey") }, DateTime.Today.AddDays(3)),
                TestProperties = new TestProperties
                {
                    UniqueId = OlxTestId,
                    TestType = new TestType("OLX"),
                    DisplayName = "Drop B-3 link",
                    InputFiles = new List<TestInputFile>(),
                    Results = new TestResults { Files = new List<TestFile>(), Verdict = Verdict.Unknown, CompletionStatus = CompletionStatus.NotDone }
                },
                WorkspacePath = Directory.CreateDirectory(Path.Combine(DataFolder, "workspace")).FullName
            };
            handle.Tests.Add(test);
            ITestFlowTestView view = null;
            OnUi(() => view = Extension.GetTestView());
            ShowView(view.MainView, () => view.Enter(handle, test));
            return (handle, test);
        }

        /// <summary>Closes what is open and shows <paramref name="view"/> as the phone's page, then enters it.</summary>
        public void ShowView(object view, Action enter)
        {
            OnUi(() =>
            {
                while (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(false);
                while (Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                    Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync(false);
                Xamarin.Forms.Application.Current.MainPage = view as Page ?? new ContentPage { Content = (View)view };
                enter();
            });
        }

        /// <summary>Runs <paramref name="action"/> on the phone's UI thread and waits for it.</summary>
        public void OnUi(Action action)
        {
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try { action(); }
                    catch (Exception e) { failure = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            Phone.WaitIdle(100, 5000);
            if (failure != null)
                throw new Exception("on the UI thread", failure);
        }

        /// <summary>Signs in to the sign-in service as the host does and returns the access token.</summary>
        private string SignIn()
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                var body = new System.Net.Http.StringContent("{\"userId\":\"tech1@northfield.example\",\"password\":\"tech1pass\",\"accountName\":\"northfield\",\"clientName\":\"tfm\"}", System.Text.Encoding.UTF8, "application/json");
                var reply = client.PostAsync(Url + "/iam/v1/login", body).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return (string)Newtonsoft.Json.Linq.JObject.Parse(reply)["accessToken"];
            }
        }

        /// <summary>Runs a phone command and returns the screen printed after it.</summary>
        public string Run(string command)
        {
            Phone.Run(command);
            return Phone.Screen();
        }

        /// <summary>Waits until the screen shows <paramref name="text"/> (at most <paramref name="seconds"/>).</summary>
        public string WaitFor(string text, int seconds = 20) => WaitUntil(screen => screen.Contains(text), seconds);

        /// <summary>Waits until the screen meets <paramref name="shown"/> (at most <paramref name="seconds"/>).</summary>
        public string WaitUntil(Func<string, bool> shown, int seconds = 20)
        {
            string screen = Phone.Screen();
            for (var until = DateTime.UtcNow.AddSeconds(seconds); !shown(screen) && DateTime.UtcNow < until;)
            {
                Thread.Sleep(200);
                Phone.WaitIdle(100, 1000);
                screen = Phone.Screen();
            }
            return screen;
        }

        /// <summary>Waits until what the phone printed to its host (toasts, URLs opened) shows <paramref name="text"/>.</summary>
        public string WaitForOutput(string text, int seconds = 20)
        {
            for (int i = 0; i < seconds * 5 && !Printed().Contains(text); i++)
                Thread.Sleep(200);
            return Printed();
        }

        private string Printed()
        {
            lock (printer)
                return Output.ToString();
        }

        public void Dispose()
        {
            Phone.Stop();
            servers.StopAsync().GetAwaiter().GetResult();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }

        /// <summary>The host side of a job test view: the job's tests, standing on the first after Reset.</summary>
        public class TestHandle : Handle, ITestFlowTestHandle
        {
            public List<ITestInfo> Tests { get; } = new List<ITestInfo>();
            public int Commits { get; private set; }

            public bool GoToPreviousTest() => false;
            public bool GoToNextTest() => false;
            public void SetAttentionRequest(ITestInfo testInfo) { }
            public ITestTransaction BeginTestTransaction(ITestInfo testInfo) => new Transaction(this, testInfo);
            public IEnumerator<ITestInfo> GetTestsEnumerator() => new Tests_(Tests);

            private sealed class Transaction : ITestTransaction
            {
                private readonly TestHandle handle;
                public Transaction(TestHandle handle, ITestInfo test) { this.handle = handle; TestUniqueId = test.TestProperties.UniqueId; }
                public Guid TestUniqueId { get; }
                public void Commit() => handle.Commits++;
                public void Rollback() { }
            }

            private sealed class Tests_ : IEnumerator<ITestInfo>
            {
                private readonly List<ITestInfo> tests;
                private int index;
                public Tests_(List<ITestInfo> tests) { this.tests = tests; }
                public ITestInfo Current => tests[index];
                object System.Collections.IEnumerator.Current => Current;
                public bool MoveNext() => ++index < tests.Count ? true : (index = tests.Count - 1) < 0;
                public void Reset() => index = 0;
                public void Dispose() { }
            }
        }

        public class TestInfo : ITestInfo
        {
            public JobProperties JobProperties { get; set; }
            public TestProperties TestProperties { get; set; }
            public string WorkspacePath { get; set; }
        }

        /// <summary>The host side of a view: its information, the modal pages and menu commands it was given.</summary>
        public class Handle : ITestFlowToolHandle
        {
            public Dictionary<TestFlowInformation, string> Information { get; } = new Dictionary<TestFlowInformation, string>();
            public Dictionary<string, ICommand> Menu { get; } = new Dictionary<string, ICommand>();

            public string TestFlowAuthenticationToken { get; set; }
            public string FmsAuthenticationToken => null;
            public string GetTestFlowInformation(TestFlowInformation information) => Information.TryGetValue(information, out var value) ? value : string.Empty;
            public bool RefreshMainView() => true;
            public void DisplayToast(string toast) { }
            public bool DisplayModalPage(object modalPage) => Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync((Page)modalPage) != null;
            public bool CloseModalPage() => Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync() != null;
            public bool AddContextMenuCommand(string commandText, ICommand command) { Menu[commandText] = command; return true; }
            public bool RemoveContextMenuCommand(ICommand command)
            {
                foreach (var item in new List<KeyValuePair<string, ICommand>>(Menu))
                    if (item.Value == command)
                        Menu.Remove(item.Key);
                return true;
            }
        }
    }
}
