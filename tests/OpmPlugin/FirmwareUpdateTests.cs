using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Xunit;

namespace TestFlowMobile.Tests.OpmPlugin
{
    /// <summary>A firmware update the meter asks for, through the plug-in and the software-update server.</summary>
    [Collection("OpmPhone")]
    public class FirmwareUpdateTests
    {
        private readonly OpmPluginHost host;

        public FirmwareUpdateTests(OpmPluginHost host)
        {
            this.host = host;
            host.StartTool();
        }

        [Fact]
        public void AnUpdateAskedByTheMeterRunsToItsEnd()
        {
            host.Connect("PX1-000900");
            for (int i = 0; i < 600 && host.FirmwarePx1.SoftwareVersion != "1.1.0"; i++)
                Thread.Sleep(100);

            // The meter took the whole file, checked its MD5, runs the new version and restarts.
            Assert.Equal("1.1.0", host.FirmwarePx1.SoftwareVersion);
            var downloaded = Path.Combine(global::Android.App.Application.Context.CacheDir.AbsolutePath, "000900", "OpticalPowerExpert_PX1_1.1.0.bin");
            Assert.Equal(MD5.HashData(File.ReadAllBytes(Path.Combine(host.ServersData, "softwareupdate", "OpticalPowerExpert_PX1_1.1.0.bin"))), MD5.HashData(File.ReadAllBytes(downloaded)));
            Assert.Contains("== Connect ==", host.WaitFor("== Connect =="));
        }
    }
}
