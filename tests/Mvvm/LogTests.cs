using System;
using System.IO;
using System.Linq;
using Ralsanex.Mvvm;
using Xunit;

namespace TestFlowMobile.Tests.Mvvm
{
    /// <summary>
    /// The log as the app starts it: a file writer at Info level under the "App" tag.
    /// </summary>
    [Collection("Mvvm process-wide")]
    public class LogTests
    {
        private class DownloadService { }

        [Fact]
        public void FileKeepsWhatItsLevelLetsThrough()
        {
            string path = Path.Combine(Path.GetTempPath(), "mvvm-log-" + Guid.NewGuid(), "client.log");
            Log.Initialize(new FileWriter(path, " ", LogLevel.Info), "App");
            Log.BindCategory(typeof(DownloadService), "Job");
            var sender = new DownloadService();

            Log.LogDebug(sender, "hidden debug");
            Log.LogInfo(sender, "saved comment");
            Log.LogError(sender, "WebException:", "42", "timeout");
            Log.LogException(sender, new InvalidOperationException("broken", new TimeoutException("late")));

            string[] written = File.ReadAllText(path).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.DoesNotContain(written, l => l.Contains("hidden debug"));
            // The log is process-wide: threads that earlier tests left running may write to it too.
            string[] lines = written.Where(l => l.Contains(" App Job ")).ToArray();
            Assert.EndsWith(" Info App Job saved comment", lines[0]);
            Assert.EndsWith(" Error App Job WebException: 42 timeout", lines[1]);
            Assert.Contains("InvalidOperationException: broken ---> System.TimeoutException: late", lines[2]);
        }
    }
}
