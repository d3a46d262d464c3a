using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Android.App;
using Android.OS;
using Ralsanex.TestFlow.Plugin.Opm;
using Ralsanex.TestFlowMobile.SDK;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TestFlowMobile.Tests.OpmPlugin
{
    /// <summary>
    /// The OPM extension as the host joins it: created like 003's TestExtensionService creates it, its tool view
    /// shown as the phone's page and entered with a tool handle; the phone lists the simulated PX1 of Plugin.BLE.
    /// </summary>
    public sealed class OpmPluginHost : IDisposable
    {
        public static OpmPluginHost Current { get; private set; }

        public OpmTestExtension Extension { get; private set; }
        public ITestFlowToolView ToolView { get; private set; }
        public ToolHandle Handle { get; } = new ToolHandle();
        public StringWriter Output { get; } = new StringWriter();
        /// <summary>The phone's writer on <see cref="Output"/>: each write holds its lock, which a read takes too.</summary>
        private readonly TextWriter printer;
        public global::AndroidHost.Phone Phone { get; }
        public string ServersUrl { get; }
        public string ServersData { get; }
        /// <summary>A second meter that asks for a software update once connected.</summary>
        public Plugin.BLE.Simulation.SimulatedPx1 FirmwarePx1 { get; }
        /// <summary>A third meter, whose results carry no test metadata (1002) or test metadata without a name (1004).</summary>
        public Plugin.BLE.Simulation.SimulatedPx1 UnnamedPx1 { get; }
        private readonly Microsoft.AspNetCore.Builder.WebApplication servers;
        private readonly string appData;

        [Activity(MainLauncher = true)]
        public class OpmActivity : FormsAppCompatActivity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Forms.Init(this, savedInstanceState);
                Ralsanex.Mvvm.InitializerDroid.Init(this);
                var application = new Xamarin.Forms.Application();
                Current.Extension = (OpmTestExtension)Activator.CreateInstance(typeof(OpmTestExtension));
                Current.ToolView = Current.Extension.GetToolView();
                application.MainPage = (Page)Current.ToolView.MainView;
                LoadApplication(application);
                Current.ToolView.Enter(Current.Handle);
            }
        }

        public OpmPluginHost()
        {
            appData = Path.Combine(Path.GetTempPath(), "opm-plugin-tests-" + Guid.NewGuid().ToString("N"));
            if (System.Environment.GetEnvironmentVariable("TESTFLOW_APP_DATA") == null)
                System.Environment.SetEnvironmentVariable("TESTFLOW_APP_DATA", appData);
            ServersUrl = $"http://127.0.0.1:{TestFlowMobile.Tests.JobManager.JobManagerFixture.FreePort()}";
            ServersData = Path.Combine(appData, "servers");
            servers = Servers.StubServers.Create(ServersUrl, ServersData);
            servers.StartAsync().Wait();
            System.Environment.SetEnvironmentVariable("OPM_SOFTWARE_UPDATE_URL", ServersUrl);
            // The shipped PX1 asks for no update here; the firmware test uses a meter of its own.
            Plugin.BLE.Simulation.SimulatedPeripherals.All.OfType<Plugin.BLE.Simulation.SimulatedPx1>().Single(p => p.Name == "PX1-000123").CheckForUpdateDelaySeconds = 0;
            var firmwareFolder = Directory.CreateDirectory(Path.Combine(appData, "px1-000900")).FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "px1", "1001.json"), Path.Combine(firmwareFolder, "1001.json"));
            FirmwarePx1 = new Plugin.BLE.Simulation.SimulatedPx1(Guid.NewGuid(), "PX1-000900", firmwareFolder) { CheckForUpdateDelaySeconds = 1 };
            Plugin.BLE.Simulation.SimulatedPeripherals.Add(FirmwarePx1);
            var unnamedFolder = Directory.CreateDirectory(Path.Combine(appData, "px1-000124")).FullName;
            var unnamed = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "px1", "1002.json")));
            unnamed.Remove("TestMetadata");
            File.WriteAllText(Path.Combine(unnamedFolder, "1002.json"), unnamed.ToString());
            unnamed["Id"] = "1004";
            unnamed["DateTime"] = "2026-12-01T10:05:00Z";
            unnamed["TestMetadata"] = new Newtonsoft.Json.Linq.JObject { ["Operator"] = "Tech A" };
            File.WriteAllText(Path.Combine(unnamedFolder, "1004.json"), unnamed.ToString());
            UnnamedPx1 = new Plugin.BLE.Simulation.SimulatedPx1(Guid.NewGuid(), "PX1-000124", unnamedFolder) { CheckForUpdateDelaySeconds = 0 };
            Plugin.BLE.Simulation.SimulatedPeripherals.Add(UnnamedPx1);
            Current = this;
            Phone = new global::AndroidHost.Phone(printer = TextWriter.Synchronized(Output));
            Phone.Start(typeof(OpmActivity));
        }

        /// <summary>Shows the tool view and enters it again, disconnected from any meter.</summary>
        public void StartTool()
        {
            if (Phone.Screen().Contains("Disconnect from"))
                Phone.Run("tap \"Disconnect from\"");
            Device.InvokeOnMainThreadAsync(() =>
            {
                Xamarin.Forms.Application.Current.MainPage = (Page)ToolView.MainView;
                ToolView.Enter(Handle);
            }).Wait();
            WaitFor("== Connect ==");
        }

        /// <summary>Taps the meter named <paramref name="name"/> in the list and waits for its results.</summary>
        public string Connect(string name, string shown = "Feeder 12 power")
        {
            WaitFor(name);
            return Tap(name, shown);
        }

        /// <summary>Taps the line showing <paramref name="line"/> and waits until the screen shows <paramref name="shown"/>
        /// (a result's page is shown at once and filled when the result is read from the meter's cache).</summary>
        public string Tap(string line, string shown)
        {
            Phone.Run("tap \"" + line + "\"");
            return WaitFor(shown);
        }

        /// <summary>Runs a phone command and returns the screen printed after it.</summary>
        public string Run(string command)
        {
            Phone.Run(command);
            return Phone.Screen();
        }

        /// <summary>Waits until the screen shows <paramref name="text"/> (at most <paramref name="seconds"/>).</summary>
        public string WaitFor(string text, int seconds = 20)
        {
            string screen = Phone.Screen();
            for (int i = 0; i < seconds * 5 && !screen.Contains(text); i++)
            {
                Thread.Sleep(200);
                Phone.WaitIdle(100, 1000);
                screen = Phone.Screen();
            }
            return screen;
        }

        /// <summary>Waits until what the phone printed to its host (files opened) shows <paramref name="text"/>.</summary>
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
            Plugin.BLE.Simulation.SimulatedPeripherals.Remove(FirmwarePx1);
            Plugin.BLE.Simulation.SimulatedPeripherals.Remove(UnnamedPx1);
            servers.StopAsync().Wait();
            Directory.Delete(appData, true);
        }

        /// <summary>The host side of the tool view: its information and the menu commands it was given.</summary>
        public sealed class ToolHandle : ITestFlowToolHandle
        {
            public Dictionary<TestFlowInformation, string> Information { get; } = new Dictionary<TestFlowInformation, string>
            {
                [TestFlowInformation.EnvironmentName] = "PROD",
                [TestFlowInformation.SelectedReportGeneration] = "Local",
            };

            public string TestFlowAuthenticationToken { get; set; }
            public string FmsAuthenticationToken => null;
            public string GetTestFlowInformation(TestFlowInformation information) => Information.TryGetValue(information, out var value) ? value : string.Empty;
            public bool RefreshMainView() => true;
            public void DisplayToast(string toast) { }
            public bool DisplayModalPage(object modalPage) => true;
            public bool CloseModalPage() => true;
            public bool AddContextMenuCommand(string commandText, ICommand command) => true;
            public bool RemoveContextMenuCommand(ICommand command) => true;
        }
    }
}
