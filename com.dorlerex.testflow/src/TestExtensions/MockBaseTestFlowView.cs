/*
 * Abstract base for a mock view handed to the SDK: it keeps the SDK handle and the object shown as
 * main view, and forwards show, hide and lifecycle notifications as text to a view handler's event
 * log. Subclasses set TestFlowHandle and MainView, then call Enter with their handler; until then
 * logged events are dropped.
 */
namespace Ralsanex.TestFlowNGMobile.App.TestExtensions
{
    using System.Threading.Tasks;
    using Ralsanex.TestFlowMobile.SDK;
    using Xamarin.Forms;

    internal abstract class MockBaseTestFlowView : ITestFlowView
    {
        private MockBaseViewHandler _viewHandler;

        protected ITestFlowViewHandle TestFlowHandle { get; set; }

        protected MockBaseTestFlowView()
        {
            MainView = null;
        }

        public virtual void Dispose()
        {
            TestFlowHandle = null;
        }

        /// <summary>
        /// Also true before a subclass has set the handle.
        /// </summary>
        public bool IsDisposed => TestFlowHandle == null;
        public bool InError { get; private set; }

        public object MainView { get; protected set; }

        protected Task Enter(MockBaseViewHandler viewHandler)
        {
            _viewHandler = viewHandler;
            return Task.CompletedTask;
        }

        public void ChangeMainView(object mainView)
        {
            MainView = mainView;
            TestFlowHandle.RefreshMainView();
        }

        public void NotifyViewShowing()
        {
            LogEvent("NotifyViewShowing");
        }

        public void NotifyViewHiding()
        {
            LogEvent("NotifyViewHiding");
        }

        public void NotifyLifeCycleEvent(string eventName)
        {
            LogEvent($"NotifyLifeCycleEvent: {eventName}");
        }

        protected void LogEvent(string evt)
        {
            _viewHandler?.LogEvent(evt);
        }
    }
}
