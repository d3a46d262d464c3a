/*
 * UI tests drive the plug-in through an OlxPluginHost. They send text commands such as tap, type
 * and back, and read back a text dump of the screen. Effects are then checked in the files the
 * servers write under the host's data folder. xUnit builds a new class instance, and so a new
 * host, for each test, and Dispose tears it down afterwards. The "Phone" collection keeps these
 * tests from running in parallel with the others in that collection. Most tests start from the
 * tool already connected. The last test instead builds a link view on the UI thread and counts its
 * paints.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Views;
using Ralsanex.TestFlowMobile.SDK;
using Xunit;

namespace TestFlowMobile.Tests.OlxPlugin
{
    /// <summary>
    /// The jobs of the OLX plug-in on the simulated OX1: the tool from the side menu (connect, measurements, settings
    /// and Wi-Fi, PDF report, disconnect) and a job test. Each test has a phone and servers of its own and opens the
    /// tool connected first.
    /// </summary>
    [Collection("Phone")]
    public class OlxJobsTests : IDisposable
    {
        /// <summary>
        /// Created per test instance, so no phone, server or device state carries over between
        /// tests.
        /// </summary>
        private readonly OlxPluginHost host = new OlxPluginHost();

        public void Dispose() => host.Dispose();

        /// <summary>
        /// Builds the path to a file the simulated device keeps under the servers' data folder.
        /// </summary>
        private string Device(string file) => Path.Combine(host.DataFolder, "servers", "ox1", "SIMOX1-0001", file);

        [Fact]
        public void Connect_lists_the_measurements_by_day_and_opens_one_with_its_link_and_element_details_and_neighbour()
        {
            var screen = host.OpenToolConnected();
            // The grouping is found for the record time converted to local time, because the list
            // groups measurements by the phone's local day.
            var group = new DayGroups().FindGroupName(new DateTime(2026, 12, 3, 10, 0, 0, DateTimeKind.Utc).ToLocalTime());
            Assert.True(screen.Contains(group), screen);
            // IndexOf compares positions in the screen dump, so Feeder A-13 must be listed above
            // Feeder A-12; passing the screen prints the dump if the check fails.
            Assert.True(screen.IndexOf("Feeder A-13") < screen.IndexOf("Feeder A-12"), screen);

            host.Run("tap \"Feeder A-13\"");
            // WaitFor returns the screen once the text appears, here the link length of the opened
            // measurement.
            screen = host.WaitFor("4020");
            Assert.Contains("== OLX measurement ==", screen);
            Assert.Contains("1250 m", screen);

            screen = host.Run("tap \"Fail\"");
            Assert.Contains("== Link details ==", screen);
            Assert.Contains("Link loss maximum: 15.00 dB", screen);
            host.Run("back");

            // The first element's touch area under the link map.
            screen = host.Run("tap \"[ContentView]\"");
            Assert.Contains("== Element details ==", screen);
            Assert.Contains("Connector loss: 0.75 dB", screen);
            host.Run("back");

            // The arrow beside the name steps to the other measurement of the list.
            host.Run("tap \"[image ArrowLeftBlue.png]\"");
            // DoesNotContain checks that the page replaced the measurement rather than showing
            // both.
            screen = host.WaitFor("Feeder A-12");
            Assert.DoesNotContain("Feeder A-13", screen);
        }

        [Fact]
        public void Pdf_report_of_a_measurement_is_made_by_the_reporting_server_and_opened()
        {
            host.OpenToolConnected();
            host.Run("tap \"Feeder A-12\"");
            host.WaitFor("4020");
            var screen = host.Run("tap \"PDF report\"");
            Assert.Contains("MeasurementName: Feeder A-12", screen);
            host.Run("type 9 JOB-77");
            host.Run("tap \"CREATE\"");
            // The report is opened by a VIEW intent on the reporting server's reports address,
            // which WaitForOutput waits for in the host's output.
            var output = host.WaitForOutput("android.intent.action.VIEW " + host.Url + "/reporting/reports/");

            // Single fails unless exactly one report folder holds a report whose status is
            // Completed.
            var report = Directory.GetFiles(Path.Combine(host.DataFolder, "servers", "tm", "reports"), "report.json", SearchOption.AllDirectories)
                .Select(f => JObject.Parse(File.ReadAllText(f))).Single(r => (string)r["status"] == "Completed");
            Assert.Equal("km", (string)report["parameters"]["distanceUnit"]);
            // The opened address must contain the id of the report's first file.
            Assert.Contains((string)report["files"][0]["fileId"], output);
            // The report holds the measurement's values, its verdict and the details typed for it.
            var pdf = File.ReadAllText(Path.Combine(host.DataFolder, "servers", "tm", "reports", (string)report["reportId"], report["files"][0]["fileId"] + ".pdf"));
            Assert.Contains("Verdict: Fail", pdf);
            Assert.Contains("1310 nm  Loss: 13.70 dB  ORL: 38.20 dB", pdf);
            Assert.Contains("Job ID: JOB-77", pdf);
        }

        [Fact]
        public void Settings_show_the_instrument_and_its_wifi_lists_networks_as_it_opens_joins_two_in_turn_and_forgets_one()
        {
            host.OpenToolConnected();
            var screen = host.Run("tap \"OX1 settings\"");
            Assert.Contains("Serial number - OX1SIM0001", screen);
            Assert.Contains("Firmware version - 2.4.1", screen);

            // The device's scan results fill the list as the page opens.
            host.Run("tap \"Wi-Fi\"");
            // WaitFor returns the screen once the scanned network is listed.
            Assert.Contains("Van-Hotspot", host.WaitFor("Van-Hotspot"));

            host.Run("tap \"FieldOffice\"");
            Assert.Contains("Password for: FieldOffice", host.WaitFor("Password for: FieldOffice"));
            host.Run("type \"[entry]\" field-secret");
            host.Run("tap \"Connect\"");
            host.WaitFor("Current connected network");
            // After the first join, the device has exactly one saved network.
            Assert.Equal("FieldOffice", (string)JObject.Parse(File.ReadAllText(Device("networks.json")))["Saved"].Single()["Ssid"]);

            // A second network joined replaces the first as the connected one.
            host.Run("tap \"Van-Hotspot\"");
            host.WaitFor("Password for: Van-Hotspot");
            host.Run("type \"[entry]\" van-secret");
            host.Run("tap \"Connect\"");
            screen = host.WaitFor("Available configured networks");
            // The index order places Van-Hotspot under the connected heading and above the
            // configured list.
            Assert.True(screen.IndexOf("Current connected network") < screen.IndexOf("Van-Hotspot") && screen.IndexOf("Van-Hotspot") < screen.IndexOf("Available configured"), screen);

            // The delete button is on the connected network, and Forget confirms it in the popup.
            host.Run("tap \"[image button ic_Delete.png]\"");
            host.Run("tap \"Forget\"");
            // The popup covers the page until the device has forgotten the network.
            host.WaitUntil(text => text.Contains("== OX1 Wi-Fi ==") && !text.Contains("Current connected network"));
            // Forgetting the connected Van-Hotspot leaves FieldOffice as the only saved network on
            // the device.
            Assert.Equal("FieldOffice", (string)JObject.Parse(File.ReadAllText(Device("networks.json")))["Saved"].Single()["Ssid"]);
        }

        [Fact]
        public void Sync_saves_the_instrument_result_into_the_job_test_and_shows_it()
        {
            // The job's test syncs over the connection the tool made.
            host.OpenToolConnected();
            var (handle, test) = host.ShowJobTest();
            // The connected instrument holds the test's result: the view asks to sync it.
            Assert.Contains("Sync confirmation: OX1SIM0001", host.WaitFor("[Sync]"));
            // The handle's menu also gains a Sync entry.
            Assert.Contains("Sync", handle.Menu.Keys);

            host.Run("tap \"Sync\"");
            // The screen is awaited until a value of the synced result appears.
            var screen = host.WaitFor("812");

            // The sync commits the job test exactly once.
            Assert.Equal(1, handle.Commits);
            Assert.Equal(Verdict.Pass, test.TestProperties.Results.Verdict);
            Assert.Equal(CompletionStatus.Completed, test.TestProperties.Results.CompletionStatus);
            var file = test.TestProperties.Results.Files.Single().FilePath;
            // The result file is named after the instrument record's result id.
            Assert.Equal("3e8a9b2c-1d4f-4a6b-9c0d-7e5f6a4b3c21.json", Path.GetFileName(file));
            Assert.NotNull(JObject.Parse(File.ReadAllText(file))["measurement"]);
            Assert.Contains("Pass", screen);
            // The instrument marked its result synchronised and received the job with its test.
            Assert.True((bool)JArray.Parse(File.ReadAllText(Device("records.json")))[1]["Synced"]);
            var job = JObject.Parse(File.ReadAllText(Device(Path.Combine("jobs", OlxPluginHost.JobId + ".json"))));
            // The job file on the device lists the plug-in's test as its first test.
            Assert.Equal(OlxPluginHost.OlxTestId.ToString(), (string)job["Tests"][0]["TestId"]);
        }

        [Fact]
        public void Disconnect_goes_back_to_the_instrument_list_and_connects_again()
        {
            host.OpenToolConnected();
            host.Run("tap \"Disconnect from OX1\"");
            var screen = host.WaitFor("Last connection");
            Assert.Contains("== DetectorViewPage ==", screen);
            Assert.Contains("SIMOX1-0001", screen);

            host.Run("tap \"SIMOX1-0001\"");
            // Tapping the device in the list connects again, and the measurement list is loaded
            // once more.
            screen = host.WaitFor("Feeder A-12");
            Assert.True(screen.Contains("== Optical Explorer ==") && screen.Contains("Feeder A-12"), screen);
        }

        [Fact]
        public void Link_map_paints_once_laid_out_not_when_built()
        {
            int paints = 0;
            SkiaSharp.Views.Forms.SKCanvasView canvas = null;
            host.OnUi(() =>
            {
                // The view and its named canvas are created on the UI thread, and FindByName looks
                // the canvas up in the view's name scope.
                canvas = Xamarin.Forms.NameScopeExtensions.FindByName<SkiaSharp.Views.Forms.SKCanvasView>(new LinkOverviewView(), "SkLinkOverviewCanvasView");
                canvas.PaintSurface += (s, e) => paints++;
            });
            // Building the view alone must not paint the canvas.
            Assert.Equal(0, paints);
            host.OnUi(() => canvas.Layout(new Xamarin.Forms.Rectangle(0, 0, 360, 40)));
            // Laying the canvas out at a non-zero size paints it exactly once.
            Assert.Equal(1, paints);
        }
    }
}
