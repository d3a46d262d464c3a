/*
 * Describes an OLX test extension to the TestFlow host. The constructor fills in its name, its
 * single test type, the tool and test view features and a Bluetooth permission, taking the text
 * from resources. It also creates one Factory that both views share. GetTestView and GetToolView
 * create their view lazily and hand back the cached one until it reports being disposed.
 */
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.TestFlowMobile.SDK;
using System.Collections.Generic;
using Ralsanex.TestFlow.Plugin.OLX.Resources;

namespace Ralsanex.TestFlow.Plugin.OLX
{
    public class OLXTestExtensionBase : ITestExtension
    {
        /// <summary>
        /// Cached views: each is null until first requested and is replaced once it reports
        /// disposal.
        /// </summary>
        private OlxTestFlowTestView testView;
        private OlxTestFlowToolView toolView;

        public string Name { get; private set; }

        public Factory Factory { get; private set; }

        public IList<TestType> SupportedTestTypes { get; private set; }

        public IList<SupportedFeature> SupportedFeatures { get; private set; }

        public ExtensionPermission[] Permissions { get; private set; }

        public OLXTestExtensionBase()
        {
            // Each extension instance builds its own Factory, and that Factory replaces the static
            // Factory.IocInstance.
            Factory = new Factory();
            SupportedTestTypes = new List<TestType> { new TestType(Resources.Resources.OLX) };
            Name = Resources.Resources.OpticalExplorer;
            SupportedFeatures = new List<SupportedFeature>
            {
                SupportedFeature.ToolView,
                SupportedFeature.TestView
            };

            // Bluetooth is the only permission this extension declares.
            Permissions = new ExtensionPermission[]{ExtensionPermission.Bluetooth};
        }

        public ITestFlowTestView GetTestView()
        {
            // A view is rebuilt only after it is disposed, and otherwise reused across calls.
            if (testView == null || testView.IsDisposed)
            {
                testView = new OlxTestFlowTestView(Factory);
            }
            return testView;
        }

        public ITestFlowToolView GetToolView()
        {
            // Uses the same reuse rule as GetTestView, so a disposed tool view is rebuilt from the
            // shared Factory rather than returned.
            if (toolView == null || toolView.IsDisposed)
            {
                toolView = new OlxTestFlowToolView(Factory);
            }
            return toolView;
        }
    }
}
