/*
 * Runs the OPM extension's test view the way a job does. Each test builds a test whose results
 * point at a workspace folder, puts it on a host handle defined here, and shows the extension's
 * test view as the phone's page. It then drives the manual-entry steps with phone commands. The
 * result is saved off the UI thread and ends in a Commit on the handle, so tests poll the commit
 * count before they check the result file recorded in the test, its verdict, its completion status
 * and the screen. Workspaces are unique temporary folders, deleted at the end of a test only when
 * its assertions pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Ralsanex.TestFlowMobile.SDK;
using Xamarin.Forms;
using Xunit;

namespace TestFlowMobile.Tests.OpmPlugin
{
    /// <summary>The OPM test of a job: a manual result entered through the steps is saved into the test and shown.</summary>
    [Collection("OpmPhone")]
    public class OnJobTests
    {
        /// <summary>
        /// The shared collection fixture; only its phone and its Extension are used here.
        /// </summary>
        private readonly OpmPluginHost host;
        /// <summary>The extension keeps the handle of the first test it is shown with, so the tests share one.</summary>
        private static readonly TestHandle handle = new TestHandle();

        public OnJobTests(OpmPluginHost host)
        {
            this.host = host;
            // The handle is static, so its commit count is zeroed before each test; tests assert
            // exactly 1 or 0 commits.
            handle.Commits = 0;
        }

        /// <summary>
        /// A settable ITestInfo. The extension writes the saved result into TestProperties.Results,
        /// and the tests read it back from there.
        /// </summary>
        private sealed class TestInfo : ITestInfo
        {
            public JobProperties JobProperties { get; set; }
            public TestProperties TestProperties { get; set; }
            public string WorkspacePath { get; set; }
        }

        /// <summary>The host side of the test view: it shows the extension's modal pages and counts the committed transactions.</summary>
        private sealed class TestHandle : ITestFlowTestHandle, ITestTransaction
        {
            public int Commits { get; set; }
            public string TestFlowAuthenticationToken => null;
            public string FmsAuthenticationToken => null;
            public Guid TestUniqueId { get; set; }
            /// <summary>
            /// Returns an empty string for every kind of information.
            /// </summary>
            public string GetTestFlowInformation(TestFlowInformation information) => string.Empty;
            public bool RefreshMainView() => true;
            public void DisplayToast(string toast) { }
            /// <summary>
            /// The push is queued on the main thread and true is returned before it has happened,
            /// so callers wait for the screen before acting on the modal page.
            /// </summary>
            public bool DisplayModalPage(object modalPage)
            {
                Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.Navigation.PushModalAsync((Page)modalPage));
                return true;
            }
            public bool CloseModalPage()
            {
                Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.Navigation.PopModalAsync());
                return true;
            }
            public bool AddContextMenuCommand(string commandText, ICommand command) => true;
            public bool RemoveContextMenuCommand(ICommand command) => true;
            public bool GoToPreviousTest() => false;
            public bool GoToNextTest() => false;
            /// <summary>
            /// The transaction is the handle itself, so a save's Commit increments Commits on the
            /// same object the tests read.
            /// </summary>
            public ITestTransaction BeginTestTransaction(ITestInfo testInfo) => this;
            public void SetAttentionRequest(ITestInfo testInfo) { }
            /// <summary>
            /// Reading Test gives Tests[0]. Setting it replaces the whole job with one test, so
            /// assign Tests directly when a job needs two or more tests.
            /// </summary>
            public ITestInfo Test { get => Tests[0]; set => Tests = new[] { value }; }
            /// <summary>The tests of the job, in the flow's order.</summary>
            public ITestInfo[] Tests { get; set; }
            /// <summary>
            /// A new enumerator is made on each call; its index starts at 0, so Current is already
            /// the first test.
            /// </summary>
            public IEnumerator<ITestInfo> GetTestsEnumerator() => new TestsEnumerator { Tests = Tests };
            public void Commit() => Commits++;
            /// <summary>
            /// Rollback does nothing, so a failed save leaves Commits at 0 and the test's results
            /// unchanged.
            /// </summary>
            public void Rollback() { }
        }

        /// <summary>As the host's: Reset positions it on the first test.</summary>
        private sealed class TestsEnumerator : IEnumerator<ITestInfo>
        {
            public ITestInfo[] Tests;
            private int index;
            /// <summary>
            /// Current is null once the index passes the end, rather than throwing.
            /// </summary>
            public ITestInfo Current => index < Tests.Length ? Tests[index] : null;
            object System.Collections.IEnumerator.Current => Current;
            /// <summary>
            /// The increment comes before the bound check: with {first, second}, Current is first,
            /// one MoveNext gives true with second, and the next gives false with Current null.
            /// </summary>
            public bool MoveNext() => ++index < Tests.Length;
            public void Reset() => index = 0;
            public void Dispose() { }
        }

        /// <summary>
        /// Each call makes new job and test GUIDs, so two tests made here are distinct. Results
        /// start empty with verdict Unknown and NotDone. The sub-test type "Power" fixes the manual
        /// result type.
        /// </summary>
        private static TestInfo NewTest(string workspace)
        {
            return new TestInfo
            {
                WorkspacePath = workspace,
                JobProperties = new JobProperties(Guid.NewGuid(), new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("Job", "JOB-7"),
                    new KeyValuePair<string, string>("Operator A", "Tech A"),
                    new KeyValuePair<string, string>("Operator B", "Tech B"),
                    new KeyValuePair<string, string>("Company", "Acme"),
                    new KeyValuePair<string, string>("Customer", "City"),
                    new KeyValuePair<string, string>("Location A", "CO"),
                    new KeyValuePair<string, string>("Location B", "Cabinet 4"),
                }, DateTime.Today),
                TestProperties = new TestProperties
                {
                    UniqueId = Guid.NewGuid(),
                    TestType = new TestType("OPM"),
                    SubTestType = new SubTestType("Power"),
                    DisplayName = "Feeder 3",
                    Results = new TestResults { Files = new List<TestFile>(), Verdict = Verdict.Unknown, CompletionStatus = CompletionStatus.NotDone },
                },
            };
        }

        /// <summary>Shows the test view of <paramref name="info"/> as the host does and opens the manual entry.</summary>
        private string OpenManualEntry(TestHandle handle, ITestInfo info)
        {
            // A test with no result files shows "No measurement" before the manual entry is
            // opened.
            Assert.Contains("No measurement", ShowTestView(handle, info));
            return host.Run("tap \"Manual entry\"");
        }

        /// <summary>Shows the test view of <paramref name="info"/> as the host does and returns the screen.</summary>
        private string ShowTestView(TestHandle handle, ITestInfo info)
        {
            // The page swap and Enter run on the main thread, and Wait blocks until both are done,
            // so the "screen" command that follows sees the entered view.
            var testView = host.Extension.GetTestView();
            Device.InvokeOnMainThreadAsync(() =>
            {
                // The page title matches the test's DisplayName.
                Application.Current.MainPage = new NavigationPage(new ContentPage { Title = "Feeder 3", Content = (View)testView.MainView });
                testView.Enter(handle, info);
            }).Wait();
            return host.Run("screen");
        }

        [Fact]
        public void AManualResultIsSavedIntoTheTestAndShown()
        {
            // A unique temporary folder serves as the test's workspace, where the saved result
            // file must land.
            var workspace = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "opm-onjob-" + Guid.NewGuid().ToString("N"))).FullName;
            var info = NewTest(workspace);
            handle.Test = info;
            // With the sub-test type "Power", the type step already reads power.
            Assert.Contains("Manual result type - Manual result power", OpenManualEntry(handle, info));

            // The wavelength is chosen on its own page, and the back icon returns to the entry
            // before the value is typed into entry 11.
            host.Run("tap \"Manual result wavelength\"");
            host.Run("toggle \"1310 nm\"");
            host.Run("tap ic_tfm_actionbar_back.png");
            host.Run("type 11 -12.5");
            host.Run("tap \"Manual result verdict\"");
            // Option 5 of the verdict list is the one that gives Verdict.Pass, as asserted below.
            host.Run("toggle 5");
            host.Run("tap ic_tfm_actionbar_back.png");
            host.Run("tap \"Manual result save\"");
            // The result is saved and committed off the UI thread.
            for (int i = 0; i < 100 && handle.Commits == 0; i++)
                System.Threading.Thread.Sleep(100);
            // Polls for up to 10 s; if no commit arrives, the assertion on Commits below reports
            // it.
            var screen = host.Run("screen");

            Assert.Equal(1, handle.Commits);
            var saved = info.TestProperties.Results.Files.Single().FilePath;
            // The result file is written inside the test's workspace folder.
            Assert.Equal(workspace, Path.GetDirectoryName(saved));
            Assert.Contains("-12.5", File.ReadAllText(saved));
            Assert.Equal(Verdict.Pass, info.TestProperties.Results.Verdict);
            Assert.Equal(CompletionStatus.Completed, info.TestProperties.Results.CompletionStatus);
            // The test view shows the stored result.
            Assert.Contains("Power 1310 nm", screen);
            Assert.Contains("-12.5", screen);
            Directory.Delete(workspace, true);
        }

        [Fact]
        public void ALossChosenAtTheTypeStepIsSavedWithItsReference()
        {
            var workspace = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "opm-onjob-" + Guid.NewGuid().ToString("N"))).FullName;
            var info = NewTest(workspace);
            // A test without a sub-test type lets the user choose the result type.
            info.TestProperties.SubTestType = new SubTestType(string.Empty);
            handle.Test = info;
            OpenManualEntry(handle, info);

            host.Run("tap \"Manual result type\"");
            host.Run("tap \"Manual result loss\"");
            Assert.Contains("Manual result type - Manual result loss", host.Run("tap ic_tfm_actionbar_back.png"));
            // Entry 11 takes the loss and entry 14 takes the reference power, which is saved as
            // "-3.1 dBm".
            foreach (var command in new[] { "tap \"Manual result wavelength\"", "toggle \"1550 nm\"", "tap ic_tfm_actionbar_back.png", "type 11 2.4", "type 14 -3.1", "tap \"Manual result save\"" })
                host.Run(command);
            for (int i = 0; i < 100 && handle.Commits == 0; i++)
                System.Threading.Thread.Sleep(100);

            var saved = File.ReadAllText(info.TestProperties.Results.Files.Single().FilePath);
            Assert.Contains("\"Type\":\"Loss\"", saved);
            Assert.Contains("-3.1 dBm", saved);
            Assert.Contains("Loss 1550 nm", host.Run("screen"));
            Directory.Delete(workspace, true);
        }

        [Fact]
        public void AResultOfTheSecondTestOfTheJobIsSavedIntoThatTest()
        {
            var workspace = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "opm-onjob-" + Guid.NewGuid().ToString("N"))).FullName;
            var first = NewTest(workspace);
            var second = NewTest(workspace);
            // Both tests share one workspace. The entry is opened for the second test, which is
            // not Tests[0], the test the Test getter returns.
            handle.Tests = new ITestInfo[] { first, second };
            OpenManualEntry(handle, second);

            foreach (var command in new[] { "tap \"Manual result wavelength\"", "toggle \"1310 nm\"", "tap ic_tfm_actionbar_back.png", "type 11 -12.5", "tap \"Manual result save\"" })
                host.Run(command);
            for (int i = 0; i < 100 && handle.Commits == 0; i++)
                System.Threading.Thread.Sleep(100);

            // The save goes to the test the view was entered with, so the first test's file list
            // stays empty.
            Assert.Empty(first.TestProperties.Results.Files);
            Assert.Contains("-12.5", File.ReadAllText(second.TestProperties.Results.Files.Single().FilePath));
            Directory.Delete(workspace, true);
        }

        [Fact]
        public void ALossTypedWithDecimalCommasKeepsItsValues()
        {
            var workspace = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "opm-onjob-" + Guid.NewGuid().ToString("N"))).FullName;
            var info = NewTest(workspace);
            info.TestProperties.SubTestType = new SubTestType("Loss");
            handle.Test = info;
            var culture = System.Globalization.CultureInfo.GetCultureInfo("de-DE");
            System.Globalization.CultureInfo previous = null;
            // The culture is switched on the main thread, where the entries are read, and the
            // earlier culture is kept so it can be put back.
            Device.InvokeOnMainThreadAsync(() => { previous = System.Globalization.CultureInfo.CurrentCulture; System.Globalization.CultureInfo.CurrentCulture = culture; }).Wait();
            try
            {
                OpenManualEntry(handle, info);
                // With de-DE, "2,4" and "-3,1" are read as 2.4 and -3.1.
                foreach (var command in new[] { "tap \"Manual result wavelength\"", "toggle \"1550 nm\"", "tap ic_tfm_actionbar_back.png", "type 11 2,4", "type 14 -3,1", "tap \"Manual result save\"" })
                    host.Run(command);
                for (int i = 0; i < 100 && handle.Commits == 0; i++)
                    System.Threading.Thread.Sleep(100);
            }
            finally
            {
                // Restored in finally so that later tests on the same thread do not read numbers
                // with decimal commas.
                Device.InvokeOnMainThreadAsync(() => System.Globalization.CultureInfo.CurrentCulture = previous).Wait();
            }

            var saved = File.ReadAllText(info.TestProperties.Results.Files.Single().FilePath);
            // The file stores the numbers with a decimal point whatever the culture: 2.4 dB, and a
            // reference value of -3.1.
            Assert.Contains("2.4 dB", saved);
            Assert.Contains("\"Value\":-3.1}", saved);
            Directory.Delete(workspace, true);
        }

        [Fact]
        public void AResultThatCannotBeWrittenIsReportedAndTheEntryStaysOpen()
        {
            // The test's workspace folder is missing, so the result file cannot be written.
            var info = NewTest(Path.Combine(Path.GetTempPath(), "opm-onjob-" + Guid.NewGuid().ToString("N")));
            handle.Test = info;
            OpenManualEntry(handle, info);
            foreach (var command in new[] { "tap \"Manual result wavelength\"", "toggle \"1310 nm\"", "tap ic_tfm_actionbar_back.png", "type 11 -12.5", "tap \"Manual result save\"" })
                host.Run(command);

            // The save fails inside the extension, which reports it in an error dialog; the test
            // waits up to 10 s for it.
            Assert.Contains("== dialog: Error", host.WaitFor("== dialog: Error", 10));
            // After OK, the manual entry is still open with its save button, and nothing was
            // committed.
            Assert.Contains("[Manual result save]", host.Run("answer OK"));
            Assert.Equal(0, handle.Commits);
            host.Run("tap ic_tfm_actionbar_back.png");
        }

        [Fact]
        public void AMeterResultOfOneWavelengthInTheTestIsShownWithItsWavelength()
        {
            var workspace = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "opm-onjob-" + Guid.NewGuid().ToString("N"))).FullName;
            var info = NewTest(workspace);
            // A PX1 result measured with auto wavelength on, at one wavelength.
            var file = Path.Combine(workspace, Guid.NewGuid() + ".json");
            // A meter result file from the test data is attached straight to the test's results,
            // with no manual entry.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "px1", "1001.json"), file);
            info.TestProperties.Results.Files.Add(new TestFile { FilePath = file });
            handle.Test = info;

            // The result was measured at a single wavelength, and the view labels it with that
            // wavelength, 1310 nm.
            Assert.Contains("Power 1310 nm", ShowTestView(handle, info));
            Directory.Delete(workspace, true);
        }

        [Fact]
        public void AResultWithoutValueIsNotSaved()
        {
            var workspace = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "opm-onjob-" + Guid.NewGuid().ToString("N"))).FullName;
            var info = NewTest(workspace);
            handle.Test = info;
            OpenManualEntry(handle, info);

            // Saving with no value typed shows the blank-value error at once.
            var screen = host.Run("tap \"Manual result save\"");
            Assert.Contains("== dialog: Error - Manual result blank error", screen);
            host.Run("answer OK");
            Assert.Equal(0, handle.Commits);
            Assert.Empty(info.TestProperties.Results.Files);
            // Nothing is written to the workspace and nothing is added to the test.
            Assert.Empty(Directory.GetFiles(workspace));
            // Leaves the manual entry open so the next test starts from the test view.
            host.Run("tap ic_tfm_actionbar_back.png");
            Directory.Delete(workspace, true);
        }
    }
}
