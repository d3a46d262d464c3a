/*
 * Describes the OLX extension to the TestFlow host and hands out its two views, both of which are
 * built on one shared factory.
 */
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using System.Collections.Generic;

namespace Ralsanex.TestFlow.Plugin.OLX
{
    public class OLXTestExtensionBase : ITestExtension
    {
        #region fields

        private OlxTestFlowTestView testView;
        private OlxTestFlowToolView toolView;

        #endregion

        #region properties

        public string Name { get; private set; }
        public Factory Factory { get; private set; }
        public IList<TestType> SupportedTestTypes { get; private set; }
        public IList<SupportedFeature> SupportedFeatures { get; private set; }
        public ExtensionPermission[] Permissions { get; private set; }

        #endregion

        #region ctor

        public OLXTestExtensionBase()
        {
            // The factory, and with it its container, is created once per extension and passed to
            // every view the extension builds, so test and tool views resolve objects from the
            // same container.
            Factory = new Factory();
            SupportedTestTypes = new List<TestType>() { new TestType(Resources.Resources.OLX) };
            Name = Resources.Resources.OpticalExplorer;
            SupportedFeatures = new List<SupportedFeature>() { SupportedFeature.OffJob, SupportedFeature.OnJob };
            Permissions = new[] { ExtensionPermission.Microphone };
        }

        #endregion

        #region methods

        public ITestFlowTestView GetTestView()
        {
            // A new view is built on the first call or once the cached one reports that it is
            // disposed; otherwise the same instance is returned.
            if (testView == null || testView.IsDisposed)
            {
                testView = new OlxTestFlowTestView(Factory);
            }

            return testView;
        }

        public ITestFlowToolView GetToolView()
        {
            if (toolView == null || toolView.IsDisposed)
            {
                toolView = new OlxTestFlowToolView(Factory);
            }

            return toolView;
        }

        #endregion
    }
}
