/*
 * Test-page mock view. Each Enter stores the SDK handle and test info, refreshes its handler for
 * that test, publishes the handler's view as MainView and registers the token and toast commands.
 * It then hands the handler to the base so the following log line is recorded.
 */
namespace Ralsanex.TestFlowNGMobile.App.TestExtensions
{
    using System.Threading.Tasks;
    using Ralsanex.TestFlowMobile.SDK;
    using Xamarin.Forms;

    internal class MockTestTestFlowView : MockBaseTestFlowView, ITestFlowTestView
    {
        private MockTestViewHandler _viewHandler;

        public ITestInfo TestInfo { get; private set; }
        public ITestFlowTestHandle Handle { get; private set; }

        public override void Dispose()
        {
            base.Dispose();
            Handle = null;
            TestInfo = null;
            _viewHandler.Dispose();
        }

        public Task Enter(ITestFlowTestHandle handle, ITestInfo testInfo)
        {
            TestFlowHandle = Handle = handle;
            TestInfo = testInfo;

            // The handler is built on the first Enter only and reused for later tests.
            if (_viewHandler == null)
                _viewHandler = new MockTestViewHandler(handle, this);
            _viewHandler.Refresh(handle, testInfo);
            _viewHandler.RefreshView();

            MainView = _viewHandler.CurrentView;

            _viewHandler.AddDisplayModalPageCommand();
            _viewHandler.AddDisplayToastCommand("Toast from TOOL view");

            var result = base.Enter(_viewHandler);
            LogEvent("Enter test: " + TestInfo.TestProperties.DisplayName);

            return result;
        }
    }
}
