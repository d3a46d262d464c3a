/*
 * Base view handlers for the mock views. The non-generic class owns one MockApplicationState and
 * turns its change notifications into work on the main thread: a new CurrentView runs RefreshView,
 * and a new CurrentModal runs RefreshModal. The generic class adds the SDK handle and the logic
 * view. It keeps the current Xamarin view and passes each change of it to the logic view, maps the
 * modal state to showing or closing the token page, and registers context-menu commands that carry
 * the shared state.
 */
namespace Ralsanex.TestFlowNGMobile.App.TestExtensions
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Ralsanex.Mvvm;
    using Ralsanex.TestFlowMobile.SDK;
    using Xamarin.Forms;

    internal abstract class MockBaseViewHandler : IDisposable
    {
        public MockApplicationState States { get; private set; }

        protected MockBaseViewHandler()
        {
            States = new MockApplicationState();
            // Dispose removes this subscription; a handler that is never disposed stays attached
            // to its state object.
            States.PropertyChanged += StatesOnPropertyChanged;
        }

        public virtual void Dispose()
        {
            States.PropertyChanged -= StatesOnPropertyChanged;
        }

        public abstract Task RefreshView();
        public abstract object GetCurrentView();
        public abstract ICommand AddDisplayModalPageCommand();
        public abstract ICommand AddDisplayToastCommand(string message);

        public abstract void LogEvent(string evt);


        private void StatesOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes of any other property are ignored.
            if (e.PropertyName == MockApplicationState.PropertyCurrentView)
            {
                // State may change on any thread, but page navigation must run on the main thread,
                // so the refresh is queued there.
                Device.BeginInvokeOnMainThread(async () => await RefreshView());
            }
            else if (e.PropertyName == MockApplicationState.PropertyCurrentModal)
            {
                Device.BeginInvokeOnMainThread(RefreshModal);
            }
        }

        protected abstract void RefreshModal();
    }

    internal abstract class MockBaseViewHandler<TXamarinViewType, THandleType> : MockBaseViewHandler where TXamarinViewType : VisualElement
    where THandleType : class, ITestFlowViewHandle
    {
        public TXamarinViewType CurrentView { get; private set; }

        protected THandleType TestFlowHandle;
        protected MockBaseTestFlowView LogicView;

        protected MockBaseViewHandler(THandleType testFlowHandle, MockBaseTestFlowView logicView) : base()
        {
            TestFlowHandle = testFlowHandle;
            LogicView = logicView;
        }

        public override void Dispose()
        {
            TestFlowHandle = null;
            LogicView = null;
            base.Dispose();
        }

        public override object GetCurrentView()
        {
            return CurrentView;
        }

        protected override void RefreshModal()
        {
            // None closes the modal page and Token shows the token page; an enum value outside
            // these two throws.
            switch (States.CurrentModal)
            {
                case MockApplicationState.ModalState.None:
                    CloseModalPage();
                    break;
                case MockApplicationState.ModalState.Token:
                    DisplayModalTokenPage();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected void ChangeMainView(TXamarinViewType mainView)
        {
            CurrentView = mainView;
            // The logic view stores the new view as MainView and asks its SDK handle to refresh,
            // so the logic view's handle must already be set.
            LogicView.ChangeMainView(CurrentView);
        }

        protected virtual TokenModalPage DisplayModalTokenPage()
        {
            var command = new CloseModalCommand(States);
            // Four lines for the list on the token page, each a label plus a value from the
            // handle, e.g. "IAM:" followed by the IAM server address; the access token line has a
            // line break after its label.
            var infos = new[]
                        {
                            "IAM:" + TestFlowHandle.GetTestFlowInformation(TestFlowInformation.IAMServerAddress),
                            "T&M:" + TestFlowHandle.GetTestFlowInformation(TestFlowInformation.TAndMServerAddress),
                            "TFS:" + TestFlowHandle.GetTestFlowInformation(TestFlowInformation.TFSWebApiAddress),
                            "AccessToken:\n" + TestFlowHandle.TestFlowAuthenticationToken
                        };
            var page = new TokenModalPage(infos, command);
            TestFlowHandle.DisplayModalPage(page);
            return page;
        }

        protected virtual void CloseModalPage()
        {
            TestFlowHandle.CloseModalPage();
        }

        public override ICommand AddDisplayModalPageCommand()
        {
            // Returns null without registering anything once Dispose has cleared the handle.
            if (TestFlowHandle == null)
                return null;

            var command = new DisplayTokenPageCommand(States);
            TestFlowHandle.AddContextMenuCommand("Show token", command);

            return command;
        }

        public override ICommand AddDisplayToastCommand(string message)
        {
            // A null or empty message likewise returns null.
            if (TestFlowHandle == null || string.IsNullOrEmpty(message))
                return null;

            var command = new ToastCommand(TestFlowHandle, message);
            TestFlowHandle.AddContextMenuCommand("Show toast", command);

            return command;
        }
    }
}
