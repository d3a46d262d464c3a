/*
 * Tool mock view: the constructor sets a menu icon and chooses the page-based handler. Enter
 * builds a handler, publishes its current view as MainView, registers the token and toast
 * commands, and passes the handler to the base so the "Enter tool" event reaches its log.
 */
namespace Ralsanex.TestFlowNGMobile.App.TestExtensions
{
    using System.Threading.Tasks;
    using Ralsanex.TestFlowMobile.SDK;
    using Xamarin.Forms;

    internal class MockToolTestFlowView : MockBaseTestFlowView, ITestFlowToolView
    {
        private MockBaseViewHandler _viewHandler;

        public bool UsePageAsMainView { get; private set; }
        public object MenuIcon { get; private set; }

        public MockToolTestFlowView()
        {
            MenuIcon = new Image {Source = "ic_tfm_menu_support.png"};
            UsePageAsMainView = true;
        }

        public override void Dispose()
        {
            base.Dispose();
            MenuIcon = null;
            _viewHandler.Dispose();
        }

        public Task Enter(ITestFlowToolHandle handle)
        {
            // Set before the handler is built because the handler's constructor already asks this
            // view's handle to refresh the main view.
            TestFlowHandle = handle;

            if (UsePageAsMainView)
                _viewHandler = new MockToolViewHandlerAsPage(handle, this);
            else
                _viewHandler = new MockToolViewHandlerAsView(handle, this);

            MainView = _viewHandler.GetCurrentView();

            _viewHandler.AddDisplayModalPageCommand();
            _viewHandler.AddDisplayToastCommand("Toast from TOOL view");
            
            var result = base.Enter(_viewHandler);

            LogEvent("Enter tool");
            return result;
        }
    }
}
