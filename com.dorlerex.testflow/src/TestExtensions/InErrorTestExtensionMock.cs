/*
 * An ITestExtension whose four properties are get-only and never assigned, so they stay null. Both
 * GetTestView and GetToolView throw NotSupportedException, giving callers an extension that fails
 * as soon as a view is requested.
 */
using System.Collections.Generic;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlowNGMobile.App.TestExtensions
{
    class InErrorTestExtensionMock : ITestExtension
    {
        public string Name { get; }
        public ExtensionPermission[] Permissions { get; }
        public IList<SupportedFeature> SupportedFeatures { get; }
        public IList<TestType> SupportedTestTypes { get; }

        public ITestFlowTestView GetTestView()
        {
            throw new System.NotSupportedException();
        }

        public ITestFlowToolView GetToolView()
        {
            throw new System.NotSupportedException();
        }
    }
}
