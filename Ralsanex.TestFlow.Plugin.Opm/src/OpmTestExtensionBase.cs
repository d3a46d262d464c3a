/*
 * Describes an OPM test extension for the TestFlow SDK: it names the test type, advertises a test
 * view and a tool view, and requests geolocation permission. The constructor builds one Factory
 * that both views share, and each Get method returns a cached view, building a new one only when
 * none exists or the previous one was disposed.
 */
using System.Collections.Generic;
using Ralsanex.TestFlow.Plugin.Opm.Resources;
using Ralsanex.TestFlow.Plugin.Opm.TestFlow;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.Opm
{
    public class OpmTestExtensionBase: ITestExtension
    {
        private OpmTestFlowTestView testView;

        private OpmTestFlowToolView toolView;

        public string Name { get; }

        public Factory Factory { get;private set; }

        public IList<TestType> SupportedTestTypes { get; }

        public IList<SupportedFeature> SupportedFeatures { get; }

        public ExtensionPermission[] Permissions { get; }

        protected OpmTestExtensionBase()
        {
            // Each extension instance builds its own Factory, which also replaces the static
            // Factory.IocInstance.
            Factory = new Factory();
            SupportedTestTypes = new List<TestType>
            {
                new TestType("OPM")
            };
            Name = Resources.Resources.OpticalPowerMeter;

            SupportedFeatures = new List<SupportedFeature>
            {
                SupportedFeature.TestView,
                SupportedFeature.ToolView
            };

            Permissions = new[]
            {
                ExtensionPermission.GeoLocation
            };
        }

        public ITestFlowTestView GetTestView()
        {
            // A disposed view is replaced rather than reused, and every replacement is built with
            // the same Factory.
            if (this.testView == null || this.testView.IsDisposed)
                this.testView = new OpmTestFlowTestView(Factory);

            return this.testView;
        }

        public ITestFlowToolView GetToolView()
        {
            if (this.toolView == null || this.toolView.IsDisposed)
                this.toolView = new OpmTestFlowToolView(Factory);

            return this.toolView;
        }
    }
}
