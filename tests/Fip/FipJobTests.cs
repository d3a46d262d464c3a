using System.IO;
using System.Linq;
using Ralsanex.TestFlowMobile.SDK;
using Xunit;

namespace TestFlowMobile.Tests.Fip
{
    [Collection("Phone")]
    public class FipJobTests
    {
        [Fact]
        public void ProbeIsListedConnectedAndACaptureIsAnalysedSavedAndCommitted()
        {
            using (var host = new FipHost().Start())
            {
                host.WaitFor("FIP simulated probe");
                host.Phone.Run("tap \"Connect\"");
                host.WaitFor("[Capture]");

                host.Phone.Run("tap \"Capture\"");
                var screen = host.WaitFor("Pass");
                System.Console.WriteLine(host.Output.ToString());

                var results = host.TestProperties.Results;
                Assert.Equal(Verdict.Pass, results.Verdict);
                Assert.Equal(CompletionStatus.Completed, results.CompletionStatus);
                var file = results.Files.Last().FilePath;
                Assert.EndsWith(".alnerix2", file);
                Assert.True(File.Exists(file));
                Assert.Equal(new[] { "begin", "commit" }, host.Transactions);
            }
        }
    }
}
