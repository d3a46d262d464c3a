/*
 * Test doubles for a test extension and its views. TestExtensionMock hands out one test view and
 * one tool view, rebuilding either only after it is disposed. The commands and view handlers share
 * a MockApplicationState: the commands set CurrentModal or CurrentView, and each handler's
 * RefreshView swaps its main view to match CurrentView. Events passed to a handler's LogEvent
 * always go to its job view model, whichever view is showing.
 */
using System.Collections;
using System.Collections.Generic;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlowNGMobile.App.TestExtensions
{
    class TestExtensionMock : ITestExtension
    {
        /// <summary>
        /// The private setters are never called here, so all four properties stay null.
        /// </summary>
        public string Name { get; private set; }
        public ExtensionPermission[] Permissions { get; private set; }
        public IList<SupportedFeature> SupportedFeatures { get; private set; }
        public IList<TestType> SupportedTestTypes { get; private set; }

        public ITestFlowTestView GetTestView()
        {
            // The cached view is reused until it reports IsDisposed, so callers get the same
            // instance across calls until it is torn down.
            if (_testView == null || _testView.IsDisposed)
            {
                _testView = new MockTestTestFlowView();
            }

            return _testView;
        }

        public ITestFlowToolView GetToolView()
        {
            if (_toolView == null || _toolView.IsDisposed)
            {
                _toolView = new MockToolTestFlowView();
            }
            return _toolView;
        }

        private MockTestTestFlowView _testView;
        private MockToolTestFlowView _toolView;
    }

    /// <summary>
    /// Closes any modal by setting the shared CurrentModal to None. ChangeCanExecute(true) in the
    /// constructor makes it executable right away.
    /// </summary>
    class CloseModalCommand : DelegateCommand
    {
        private MockApplicationState _states;

        public CloseModalCommand(MockApplicationState states)
        {
            _states = states;
            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            _states.CurrentModal = MockApplicationState.ModalState.None;
        }
    }

    /// <summary>
    /// Requests the token modal by setting the shared CurrentModal to Token.
    /// </summary>
    class DisplayTokenPageCommand : DelegateCommand
    {
        private MockApplicationState _states;

        public DisplayTokenPageCommand(MockApplicationState states)
        {
            _states = states;
            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            _states.CurrentModal = MockApplicationState.ModalState.Token;
        }
    }

    /// <summary>
    /// Tool-side handler that keeps a single job view for its whole life and builds the secondary
    /// view once, on first request, reusing it afterwards.
    /// </summary>
    class MockToolViewHandlerAsView : MockBaseViewHandler<Xamarin.Forms.View, ITestFlowToolHandle>
    {
        private MockToolJobView _jobView;
        private MockSecondaryView _secondaryView;
        private readonly MockToolJobViewModel _mainViewModel;

        public MockToolViewHandlerAsView(ITestFlowToolHandle testFlowHandle, MockToolTestFlowView logicView) :
            base(testFlowHandle, logicView)
        {
            // States comes from the base constructor, so the view model can only be built after
            // base runs. The job view is shown at once, whatever CurrentView holds.
            _mainViewModel = new MockToolJobViewModel(States);
            _jobView = new MockToolJobView() { BindingContext = _mainViewModel };
            ChangeMainView(_jobView);
        }

        public override void Dispose()
        {
            // The base is disposed before the view references are dropped. A handler is not meant
            // to be refreshed after disposal, because DisplayJobPage would pass the null _jobView
            // to ChangeMainView.
            base.Dispose();
            _jobView = null;
            _secondaryView = null;
        }

        /// <summary>
        /// Any ViewState other than Job or Secondary throws ArgumentOutOfRangeException.
        /// </summary>
        public override async System.Threading.Tasks.Task RefreshView()
        {
            switch (States.CurrentView)
            {
                case MockApplicationState.ViewState.Job:
                    await DisplayJobPage();
                    break;
                case MockApplicationState.ViewState.Secondary:
                    await DisplaySecondaryPage();
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        private System.Threading.Tasks.Task DisplayJobPage()
        {
            ChangeMainView(_jobView);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private System.Threading.Tasks.Task DisplaySecondaryPage()
        {
            if (_secondaryView == null)
            {
                var viewModel = new MockSecondaryViewModel(States);
                _secondaryView = new MockSecondaryView() { BindingContext = viewModel };
            }
            ChangeMainView(_secondaryView);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public override void LogEvent(string evt)
        {
            // Events go to the job view model even while the secondary view is shown, so none are
            // lost while it is hidden.
            _mainViewModel.AddEvent(evt);
        }
    }

    /// <summary>
    /// View model for the secondary view. Its ChangeViewCommand sets the shared CurrentView back to
    /// Job, and a handler's next RefreshView then shows the job view.
    /// </summary>
    class MockSecondaryViewModel : BaseViewModel
    {
        public System.Windows.Input.ICommand ChangeViewCommand { get; private set; }

        public MockSecondaryViewModel(MockApplicationState states)
        {
            ChangeViewCommand = new DelegateCommand(() => { states.CurrentView = MockApplicationState.ViewState.Job; });
        }

        /// <summary>
        /// The binding path MockSecondaryView uses to link its button to ChangeViewCommand.
        /// </summary>
        public static string PropertyChangeViewCommand = nameof(ChangeViewCommand);
    }

    class JobPage : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Only Content is set here. OnAppearing does nothing unless the caller also sets
        /// BindingContext to a MockToolJobViewModel.
        /// </summary>
        public JobPage(MockToolJobView jobView)
        {
            Content = jobView;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var jobViewModel = BindingContext as MockToolJobViewModel;
            if (jobViewModel == null)
            {
                return;
            }
            // Showing this page marks Job as the current view in the shared state.
            jobViewModel.States.CurrentView = MockApplicationState.ViewState.Job;
        }
    }

    class MockSecondaryView : Xamarin.Forms.ContentView
    {
        public MockSecondaryView()
        {
            var button = new Xamarin.Forms.Button() { Text = "Change View" };
            // The Command is bound by property path against BindingContext, so the view only works
            // when its BindingContext is a MockSecondaryViewModel.
            Xamarin.Forms.BindableObjectExtensions.SetBinding(button, Xamarin.Forms.Button.CommandProperty, MockSecondaryViewModel.PropertyChangeViewCommand);
            Content = button;
        }
    }

    /// <summary>
    /// Test-side handler. Unlike the tool handler, it builds a fresh job or secondary view on every
    /// switch and keeps neither, but skips the switch when the current view already has the
    /// requested type. The constructor shows whichever view CurrentView selects.
    /// </summary>
    class MockTestViewHandler : MockBaseViewHandler<Xamarin.Forms.View, ITestFlowTestHandle>
    {
        private readonly MockTestJobViewModel _mainViewModel;

        public MockTestViewHandler(ITestFlowTestHandle testFlowHandle, MockTestTestFlowView logicView) : base(testFlowHandle, logicView)
        {
            _mainViewModel = new MockTestJobViewModel(States);
            RefreshViewPrivate();
        }

        /// <summary>
        /// Hands the new handle and test info on to the job view model. The views are left
        /// untouched.
        /// </summary>
        public void Refresh(ITestFlowTestHandle testFlowHandle, ITestInfo testInfo)
        {
            _mainViewModel.Refresh(testFlowHandle, testInfo);
        }

        public override System.Threading.Tasks.Task RefreshView()
        {
            RefreshViewPrivate();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Synchronous version of RefreshView, also called from the constructor. Any other
        /// ViewState throws ArgumentOutOfRangeException.
        /// </summary>
        public void RefreshViewPrivate()
        {
            switch (States.CurrentView)
            {
                case MockApplicationState.ViewState.Job:
                    DisplayJobPage();
                    break;
                case MockApplicationState.ViewState.Secondary:
                    DisplaySecondaryPage();
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        private void DisplayJobPage()
        {
            // The type check stops a refresh from rebuilding a job view that is already on screen.
            // Switching Secondary to Job to Secondary, for example, creates two secondary views
            // and one job view.
            if (CurrentView is MockTestJobView)
            {
                return;
            }
            var jobView = new MockTestJobView() { BindingContext = _mainViewModel };
            ChangeMainView(jobView);
        }

        private void DisplaySecondaryPage()
        {
            if (CurrentView is MockSecondaryView)
            {
                return;
            }
            var viewModel = new MockSecondaryViewModel(States);
            var secondaryView = new MockSecondaryView() { BindingContext = viewModel };
            ChangeMainView(secondaryView);
        }

        public override void LogEvent(string evt)
        {
            _mainViewModel.AddEvent(evt);
        }
    }
}
