/*
 * Test-view info whose view comes from the extension: IntializeView asks the extension for its
 * test view proxy and stores it, so later view lookups through the base info use it.
 */
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlowNGMobile.BusinessLogic.SDK;

namespace Ralsanex.TestFlowNG.ViewModels.Extensions
{
	public class TestExtensionTestInfo : TestExtensionInfo<ITestFlowTestView>
	{
		public TestExtensionTestInfo(TestExtensionProxy testExtension)
			: base(testExtension)
		{ }

		public TestFlowTestViewProxy IntializeView()
		{
			// Needs the extension passed to the constructor; the returned proxy is also what
			// TestFlowView now holds.
			var view = TestExtension.GetTestViewProxy();
			TestFlowView = view;
			return view;
		}
	}
}
