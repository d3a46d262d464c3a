using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TestFlowMobile.Tests.App
{
    /// <summary>
    /// The start as on a phone: the host finds 003's launcher activity, which starts Forms and the
    /// TestFlow application; the first page is the login, from which the support pages are reached
    /// without signing in. Run in its own process, as the app's container, job manager and task
    /// runner are made once per process.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void LauncherActivityOpensTheLoginPage()
        {
            var screen = Phone("wait 2\nscreen\nquit\n");
            Assert.Contains("Please login", screen);
            Assert.Contains("[Submit]", screen);
            Assert.Contains("[os] app closed", screen);
        }

        [Fact]
        public void SupportPagesShowTheAssetsTheyLoad()
        {
            var screen = Phone("wait 2\ntap Skip\nwait 1\nmenu\ntap Support\ntap \"End user agreement\"\nback\ntap \"Open source licenses\"\nquit\n");
            Assert.Contains("[web file:///android_asset/end_user_license_agreement.html] End User License Agreement", screen);
            Assert.Contains("[web file:///android_asset/open_source_licenses.html] Open Source Licenses", screen);
        }

        /// <summary>Runs the phone with the app on the typed commands; returns what it printed.</summary>
        private static string Phone(string commands)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // The host and the app, installed beside the tests.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll"));
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "com.dorlerex.testflow.dll"));
            start.Environment["TESTFLOW_APP_DATA"] = Path.Combine(Path.GetTempPath(), "app-start-" + Guid.NewGuid());
            using (var phone = Process.Start(start))
            {
                phone.StandardInput.Write(commands);
                phone.StandardInput.Close();
                phone.ErrorDataReceived += (s, e) => { };
                phone.BeginErrorReadLine();
                var screen = phone.StandardOutput.ReadToEndAsync();
                var ended = phone.WaitForExit(60000);
                if (!ended)
                    phone.Kill(true);
                Assert.True(ended, "the phone did not end");
                return screen.Result;
            }
        }
    }
}
