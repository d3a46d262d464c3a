/*
 * Drives the OPM extension's off-job tool on the shared phone with the fixture's text commands,
 * and checks the printed screen, the results cached on the phone, the files the phone reports
 * opening, and what the stub servers stored. Each test starts on the connect list because the
 * constructor calls StartTool. A test connects by tapping a simulated meter's name, then polls
 * until an expected text appears before the next step. The tool handle belongs to the fixture and
 * is shared by every test, so each report test sets the report-generation mode it needs.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Ralsanex.TestFlowMobile.SDK;
using Xunit;

namespace TestFlowMobile.Tests.OpmPlugin
{
    /// <summary>One phone runs the OPM extension for these tests; it runs alone, as the other phone tests do.</summary>
    [CollectionDefinition("OpmPhone", DisableParallelization = true)]
    public class OpmPhoneCollection : ICollectionFixture<OpmPluginHost>
    {
    }

    /// <summary>The off-job tool: scan, connect, the result list, results, settings, report, disconnect.</summary>
    [Collection("OpmPhone")]
    public class OffJobTests
    {
        /// <summary>
        /// One fixture instance serves every class in the "OpmPhone" collection, so its phone,
        /// handle and meters carry over from test to test.
        /// </summary>
        private readonly OpmPluginHost host;

        public OffJobTests(OpmPluginHost host)
        {
            this.host = host;
            // xUnit builds a new instance for each test, so this runs before every test: it taps
            // "Disconnect from" if it is on screen, enters the tool view again, and waits for "==
            // Connect ==".
            host.StartTool();
        }

        /// <summary>
        /// Opens the cached file of result id as a zip archive and returns the text of its
        /// OpmMeasurement.json entry; CachedResult("1001") reads CacheDir/000123/1001. It throws if
        /// the file is not there yet, so call it only after the download has finished.
        /// </summary>
        private static string CachedResult(string id)
        {
            // The folder is named after the meter's serial number, which the information dialog
            // shows as "Unit serial number - 000123", and the file is named by the result id with
            // no extension.
            var file = Path.Combine(global::Android.App.Application.Context.CacheDir.AbsolutePath, "000123", id);
            using (var zip = ZipFile.OpenRead(file))
            using (var reader = new StreamReader(zip.GetEntry("OpmMeasurement.json").Open()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void ScanConnectListDownloadShowStepAndDisconnect()
        {
            // WaitFor returns the last screen even when it times out after 20 s, so this assertion
            // is what makes a missing meter fail the test.
            Assert.Contains("PX1-000123", host.WaitFor("PX1-000123"));
            // Connect waits until the result list shows its default text, "Feeder 12 power".
            var screen = host.Connect("PX1-000123");
            Assert.Contains("Disconnect from PX1-000123", screen);
            Assert.Contains("Drop 7 loss - 12/02/2026 14:40", screen);

            // The results were downloaded in the background into the meter's cache folder, as the meter holds them.
            host.WaitFor("Feeder 12 power");
            // The JSON is matched as raw text, so these checks rely on its serialized form having
            // no spaces around the colon.
            Assert.Contains("\"Id\":\"1001\"", CachedResult("1001"));
            Assert.Contains("-12.34", CachedResult("1001"));
            Assert.Contains("3.92", CachedResult("1002"));

            // The second argument is the text to wait for: the min/max view's heading, which
            // appears once the result has been read from the cache.
            screen = host.Tap("Feeder 12 power", "Min/Max Power 1310 nm");
            Assert.Contains("Min/Max Power 1310 nm", screen);
            Assert.Contains("-12.20", screen);
            Assert.Contains("-25.00 dBm", screen);

            // The arrow image steps to the next result, Drop 7 loss (id 1002), whose cached file
            // holds 3.92.
            screen = host.Tap("opm_ArrowRightBlue.png", "3.92");
            Assert.Contains("Drop 7 loss", screen);
            Assert.Contains("3.92", screen);
            Assert.Contains("-3.40 dBm", screen);

            // Run returns the screen right after the command, without polling for a text.
            screen = host.Run("tap \"Measurement information\"");
            Assert.Contains("Unit serial number - 000123", screen);
            Assert.Contains("Measurement date - 12/02/2026 14:40", screen);
            host.Run("tap Close");

            // After disconnecting, the tool returns to the connect list and shows the last
            // connection.
            screen = host.Run("tap \"Disconnect from\"");
            Assert.Contains("== Connect ==", screen);
            Assert.Contains("Last connection", screen);
        }

        [Fact]
        public void ThePowerUnitChosenInTheSettingsIsKept()
        {
            host.Connect("PX1-000123");
            Assert.Contains("-12.34", host.Tap("Feeder 12 power", "-12.34"));
            var screen = host.Run("tap \"PX1 settings\"");
            Assert.Contains("Software version - 1.0.0", screen);
            // The chosen unit is kept in the application's Properties, which the test reads back
            // to check it.
            screen = host.Run("tap W");
            Assert.Equal("W", Xamarin.Forms.Application.Current.Properties["CurrentPowerUnit"]);
            // The single-wavelength view shows the reading in the unit chosen.
            screen = host.Run("tap \"ic_opm_close.png\"");
            Assert.Contains("58.4", screen);
            Assert.DoesNotContain("-12.34", screen);
            host.Run("tap \"PX1 settings\"");
            // The unit is set back to dBm because the Properties outlive this test, and later
            // tests wait for "-12.34".
            host.Run("tap dBm");
            Assert.Equal("dBm", Xamarin.Forms.Application.Current.Properties["CurrentPowerUnit"]);
            screen = host.Run("tap \"ic_opm_close.png\"");
            Assert.Contains("-12.34", screen);
            Assert.DoesNotContain("58.4", screen);
        }

        [Fact]
        public void AnEditedReportIsMadeAsPdfAndOpened()
        {
            // Set on every report test because the handle is shared, and another test may have
            // left it set to Cloud.
            host.Handle.Information[TestFlowInformation.SelectedReportGeneration] = "Local";
            host.Connect("PX1-000123");
            host.Tap("Drop 7 loss", "3.92");
            var screen = host.Run("tap \"PDF report\"");
            // The report form fills the report name with the result's name.
            Assert.Contains("[entry] : Drop 7 loss", screen);
            // Entry 6 holds the report name that the PDF is named after, and entry 9 holds the job
            // id.
            host.Run("type 6 Drop 7 report");
            host.Run("type 9 JOB-1");
            host.Run("tap CREATE");

            // The phone prints each file it opens with its MIME type, and WaitForOutput polls that
            // output for up to 20 s.
            Assert.Contains("Drop 7 report.pdf] (application/pdf)", host.WaitForOutput("Drop 7 report.pdf] (application/pdf)"));
            // The report fields were written into the cached result.
            Assert.Contains("JOB-1", CachedResult("1002"));
        }

        [Fact]
        public void AReportIsMadeForAResultWithoutTestMetadata()
        {
            host.Handle.Information[TestFlowInformation.SelectedReportGeneration] = "Local";
            // PX1-000124's result 1002 has no TestMetadata, so the list shows it by id and date,
            // and that label is what Connect waits for.
            host.Connect("PX1-000124", "1002 - 12/02/2026 14:40");
            host.Tap("1002 - 12/02/2026 14:40", "3.92");
            host.Run("tap \"PDF report\"");
            host.Run("type 9 JOB-2");
            host.Run("tap CREATE");

            // Without a result name, the PDF is named by the result id.
            Assert.Contains("1002.pdf] (application/pdf)", host.WaitForOutput("1002.pdf] (application/pdf)"));
        }

        [Fact]
        public void AReportIsMadeForAResultWithoutNameListedFromTheCache()
        {
            host.Handle.Information[TestFlowInformation.SelectedReportGeneration] = "Local";
            // The first connection reads 1004 from the meter and writes it into CacheDir/000124.
            host.Connect("PX1-000124", "12/01/2026 10:05");
            // Once the result is in the phone's cache, the next connection lists it from there, by its own name: none.
            var cached = Path.Combine(global::Android.App.Application.Context.CacheDir.AbsolutePath, "000124", "1004");
            // Polls for up to 100 × 100 ms = 10 s; the loop ends without failing, and a missing
            // file shows up in the steps that follow.
            for (int i = 0; i < 100 && !File.Exists(cached); i++)
                System.Threading.Thread.Sleep(100);
            host.StartTool();
            // The cached 1004 has metadata with no name, so its label starts with " - ", an empty
            // name before the date.
            host.Connect("PX1-000124", " - 12/01/2026 10:05");
            host.Tap(" - 12/01/2026 10:05", "3.92");
            host.Run("tap \"PDF report\"");
            host.Run("type 9 JOB-3");
            host.Run("tap CREATE");

            // The empty name gives the file name ".pdf", which follows the "/" of its path in the
            // printed output.
            Assert.Contains("/.pdf] (application/pdf)", host.WaitForOutput("/.pdf] (application/pdf)"));
        }

        [Fact]
        public void ASignedInUserGetsTheReportFromTheReportingServer()
        {
            using (var client = new HttpClient())
            {
                // Signs in at the stub servers' login endpoint and blocks on .Result, then puts
                // the returned accessToken on the shared handle.
                var login = client.PostAsync(host.ServersUrl + "/iam/v1/login", new StringContent(
                    "{\"userId\":\"tech1@northfield.example\",\"password\":\"tech1pass\",\"accountName\":\"northfield\",\"clientName\":\"tfm\"}", Encoding.UTF8, "application/json")).Result;
                host.Handle.TestFlowAuthenticationToken = (string)JObject.Parse(login.Content.ReadAsStringAsync().Result)["accessToken"];
            }
            // Cloud generation needs both the measurement and the reporting address, and both
            // point at the stub servers.
            host.Handle.Information[TestFlowInformation.SelectedReportGeneration] = "Cloud";
            host.Handle.Information[TestFlowInformation.TAndMMeasurementServerAddress] = host.ServersUrl;
            host.Handle.Information[TestFlowInformation.TAndMReportingServerAddress] = host.ServersUrl;
            try
            {
                host.Connect("PX1-000123");
                host.Tap("Feeder 12 power", "-12.34");
                host.Run("tap \"PDF report\"");
                host.Run("type 9 JOB-12");
                host.Run("tap CREATE");
                var opened = host.WaitForOutput("Feeder 12 power.pdf] (application/pdf)");

                // The result was posted to the measurement server and the report made from it was downloaded and opened.
                var posted = Directory.GetFiles(Path.Combine(host.ServersData, "tm", "results")).Single();
                // Single() requires exactly one posted result, so this fails if an earlier run in
                // the same data folder posted one too.
                Assert.Equal("Cabinet 4", (string)JObject.Parse(File.ReadAllText(posted))["brief"]["FiberInformation"]["LocationB"]);
                Assert.Contains("Feeder 12 power.pdf] (application/pdf)", opened);
                // The report holds the result's readings with their status and the details typed for it.
                var pdf = File.ReadAllText(Directory.GetFiles(Path.Combine(host.ServersData, "tm", "reports"), "*.pdf", SearchOption.AllDirectories).OrderBy(File.GetLastWriteTimeUtc).Last());
                Assert.Contains("1310 nm  -12.34 dBm  Pass", pdf);
                Assert.Contains("Job ID: JOB-12", pdf);
            }
            finally
            {
                // The token is cleared in finally so that the tests after this one run signed out,
                // even if an assertion here failed.
                host.Handle.TestFlowAuthenticationToken = null;
            }
        }

        [Fact]
        public void AReportNameWithAnInvalidCharacterIsWarnedAndCut()
        {
            host.Handle.Information[TestFlowInformation.SelectedReportGeneration] = "Cloud";
            host.Connect("PX1-000123");
            host.Tap("Feeder 12 power", "-12.34");
            host.Run("tap \"PDF report\"");
            // Typing "/" into the report-name entry raises an "Invalid character" warning at once.
            var screen = host.Run("type 6 Feeder/");
            Assert.Contains("Invalid character", screen);
            // Once the warning is confirmed, the name is cut back to the text before the invalid
            // character.
            screen = host.Run("tap Ok");
            Assert.Contains("[entry] : Feeder", screen);
            Assert.DoesNotContain("Feeder/", screen);
            host.Run("tap 2");
        }
    }
}
