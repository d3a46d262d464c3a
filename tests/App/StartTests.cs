using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TestFlowMobile.Tests.App
{
    /// <summary>
    /// The app as on a phone: the host finds 003's launcher activity, which starts Forms and the
    /// TestFlow application; the first page is the login, from which the support pages are reached
    /// without signing in; the back key and long presses go where the app joins them. Run in its own
    /// process, as the app's container, job manager and task runner are made once per process.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// The phone host with the app, in its own process over a fresh app data folder; commands are typed one at
        /// a time and the screen is read back.
        /// </summary>
        private sealed class AppProcess : IDisposable
        {
            private readonly Process phone;
            private readonly StringBuilder output = new StringBuilder();

            public AppProcess()
            {
                var start = new ProcessStartInfo("dotnet")
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                // The host beside the tests and the app from 003's build output, which lays out its native libraries.
                var tests = new DirectoryInfo(AppContext.BaseDirectory);
                start.ArgumentList.Add(Path.Combine(tests.FullName, "AndroidHost.dll"));
                start.ArgumentList.Add(Path.Combine(tests.Parent.Parent.Parent.Parent.FullName, "com.dorlerex.testflow", "bin", tests.Parent.Name, tests.Name, "com.dorlerex.testflow.dll"));
                start.Environment["TESTFLOW_APP_DATA"] = Path.Combine(Path.GetTempPath(), "app-start-" + Guid.NewGuid());
                phone = Process.Start(start);
                phone.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                phone.ErrorDataReceived += (s, e) => { };
                phone.BeginOutputReadLine();
                phone.BeginErrorReadLine();
            }

            public string Output { get { lock (output) return output.ToString(); } }

            /// <summary>Types the command, then waits until the screen printed last shows <paramref name="shown"/>.</summary>
            public string Run(string command, string shown, int seconds = 60)
            {
                phone.StandardInput.WriteLine(command);
                for (var until = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < until; Thread.Sleep(500))
                {
                    var text = Output;
                    var screen = text.Substring(Math.Max(0, text.LastIndexOf("\n> ", StringComparison.Ordinal)));
                    if (screen.Contains(shown))
                        return screen;
                    phone.StandardInput.WriteLine("screen");
                }
                throw new Xunit.Sdk.XunitException("\"" + shown + "\" not shown after " + command + ":\n" + Output);
            }

            /// <summary>Quits the app; true when the phone ended.</summary>
            public bool Quit()
            {
                phone.StandardInput.WriteLine("quit");
                phone.StandardInput.Close();
                return phone.WaitForExit(60000);
            }

            public void Dispose()
            {
                if (!phone.HasExited)
                    phone.Kill(true);
                phone.Dispose();
            }
        }

        [Fact]
        public void LauncherActivityOpensTheLoginPage()
        {
            using (var phone = new AppProcess())
            {
                phone.Run("wait 2", "Please login");
                Assert.True(phone.Quit(), "the phone did not end");
                Assert.Contains("[Submit]", phone.Output);
                Assert.Contains("[os] app closed", phone.Output);
            }
        }

        /// <summary>
        /// With the servers the app's settings file names, the start shows their notice when the app's version (2.11)
        /// lies within the notice's versions, bounds included, and none otherwise.
        /// </summary>
        [Fact]
        public void StartShowsTheServerNoticeOfTheAppVersion()
        {
            WithServers(data =>
            {
                using (var phone = new AppProcess())
                    phone.Run("wait 2", "== dialog: Notification - Server maintenance on Sunday");
                var notice = Path.Combine(data, "notification", "notification.xml");
                File.WriteAllText(notice, File.ReadAllText(notice).Replace("to=\"2.11\"", "to=\"2.10\""));
                using (var phone = new AppProcess())
                {
                    phone.Run("wait 2", "Please login");
                    Assert.DoesNotContain("Notification", phone.Output);
                }
            });
        }

        [Fact]
        public void SupportPagesShowTheAssetsTheyLoad()
        {
            using (var phone = new AppProcess())
            {
                phone.Run("wait 2", "Please login");
                phone.Run("tap Skip", "Welcome to TestFlow");
                phone.Run("menu", "Support");
                phone.Run("tap Support", "End user agreement");
                phone.Run("tap \"End user agreement\"", "[web file:///android_asset/end_user_license_agreement.html] End User License Agreement");
                phone.Run("back", "Open source licenses");
                phone.Run("tap \"Open source licenses\"", "[web file:///android_asset/open_source_licenses.html] Open Source Licenses");
            }
        }

        [Fact]
        public void BackKeyClosesTheServerPopupAndModalPagesAndTheMenuSignsInAgain()
        {
            WithServers(data =>
            {
                using (var phone = new AppProcess())
                {
                    phone.Run("wait 2", "== dialog: Notification");
                    phone.Run("answer OK", "Please login");
                    // Ten taps on the logo open the server configuration popup, which closes itself on back.
                    for (var i = 0; i < 9; i++)
                        phone.Run("tap 2", "Please login");
                    phone.Run("tap 2", "== ServerConfigPopupPage ==");
                    phone.Run("back", "Please login");
                    phone.Run("tap \"Forget password\"", "== Recover password ==");
                    phone.Run("back", "Please login");
                    // Closed through ApplicationStates, the page opens again and Skip leaves the login.
                    phone.Run("tap \"Forget password\"", "== Recover password ==");
                    phone.Run("back", "Please login");
                    phone.Run("tap Skip", "Welcome to TestFlow");
                    phone.Run("menu", "[Sign in]");
                    phone.Run("tap \"Sign in\"", "Please login");
                    phone.Run("type 5 tech1@northfield.example", "tech1@northfield.example");
                    phone.Run("type 7 tech1pass", "Cabinet 12 acceptance");
                }
            });
        }

        [Fact]
        public void StatusPopupClosesOnBackAndLongPressesOfferTestOptionsAndDeleteALine()
        {
            WithServers(data =>
            {
                using (var phone = new AppProcess())
                {
                    phone.Run("wait 2", "Please login");
                    phone.Run("type 5 tech1@northfield.example", "tech1@northfield.example");
                    phone.Run("type 7 tech1pass", "Cabinet 12 acceptance");
                    phone.Run("tap \"Cabinet 12 acceptance\"", "F01");
                    // The status popup goes back through its command, so it opens again.
                    phone.Run("tap StatusView", "Remaining count");
                    phone.Run("back", "F01");
                    phone.Run("tap StatusView", "Remaining count");
                    phone.Run("back", "F01");

                    phone.Run("hold 15", "[answer] Command open map");
                    phone.Run("answer Cancel", "F01");
                    phone.Run("hold 11", "[toolbar] Delete");
                    phone.Run("tap Delete", "delete test identifier: F01");
                    var screen = phone.Run("answer Delete", "IDs: 0");
                    Assert.DoesNotContain("F01", screen);
                    // The deletion reaches the server.
                    var job = Path.Combine(data, "testflow", "northfield", "jobs", "7a2d3b5f-1c8e-4d4a-8f66-3e9f4b82d001", "job.json");
                    int Identifiers()
                    {
                        try { return ((JArray)JObject.Parse(File.ReadAllText(job))["job"]["testIdentifiers"]).Count; }
                        catch (Newtonsoft.Json.JsonException) { return -1; }
                    }
                    for (var i = 0; i < 60 && Identifiers() != 0; i++)
                        Thread.Sleep(500);
                    Assert.Equal(0, Identifiers());
                }
            });
        }

        /// <summary>A bindable stack given three views shows all three, in the source's order.</summary>
        [Fact]
        public void BindableStackLayoutStacksEveryViewOfItsSource()
        {
            var views = new[] { new Xamarin.Forms.Label { Text = "A" }, new Xamarin.Forms.Label { Text = "B" }, new Xamarin.Forms.Label { Text = "C" } };
            var stack = new Ralsanex.TestFlowNGMobile.App.CustomControls.BindableStackLayout { ItemsSource = views };
            Assert.Equal(views, ((Xamarin.Forms.StackLayout)stack.Content).Children);
        }

        /// <summary>Runs <paramref name="test"/> with the servers the app's settings file names (this machine) over a fresh data folder.</summary>
        private static void WithServers(Action<string> test)
        {
            var data = Path.Combine(Path.GetTempPath(), "app-servers-" + Guid.NewGuid());
            var servers = Servers.StubServers.Create("http://127.0.0.1:5090", data);
            servers.StartAsync().GetAwaiter().GetResult();
            try
            {
                test(data);
            }
            finally
            {
                servers.StopAsync().GetAwaiter().GetResult();
            }
        }
    }
}
