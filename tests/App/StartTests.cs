using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TestFlowMobile.Tests.App
{
    /// <summary>
    /// The start as on a phone: the host finds 003's launcher activity, which starts Forms and the
    /// TestFlow application; the first page is the login. Run in its own process, as the app's
    /// container, job manager and task runner are made once per process.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void LauncherActivityOpensTheLoginPage()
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
                phone.StandardInput.Write("wait 2\nscreen\nquit\n");
                phone.StandardInput.Close();
                phone.ErrorDataReceived += (s, e) => { };
                phone.BeginErrorReadLine();
                var screen = phone.StandardOutput.ReadToEndAsync();
                var ended = phone.WaitForExit(60000);
                if (!ended)
                    phone.Kill(true);
                Assert.True(ended, "the phone did not end");
                Assert.Contains("Please login", screen.Result);
                Assert.Contains("[Submit]", screen.Result);
                Assert.Contains("[os] app closed", screen.Result);
            }
        }
    }
}
