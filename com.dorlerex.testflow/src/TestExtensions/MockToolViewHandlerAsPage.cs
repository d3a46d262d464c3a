/*
 * Page-based tool handler together with the pages, commands, view models and shared state used by
 * the mock views. Navigation is driven by MockApplicationState: view models and commands set
 * CurrentView or CurrentModal, the base handler reacts, and MockToolViewHandlerAsPage pops or
 * pushes pages on its NavigationJobPage. The test job view model offers commands that write a
 * verdict into a test transaction, optionally attaching a JSON file copied from an embedded
 * resource into the test workspace. Events logged by the logic view land in the job view model's
 * Events collection on the UI thread.
 */
namespace Ralsanex.TestFlowNGMobile.App.TestExtensions
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Ralsanex.Mvvm;
    using Ralsanex.TestFlowMobile.SDK;
    using Ralsanex.TestFlowNG.ViewModels.Commands;
    using Xamarin.Forms;
    using TestFile = TestFlowMobile.SDK.TestFile;

    #region Views

    /// <summary>
    /// Shows a NavigationJobPage rooted in a JobPage as the current view and mirrors the token and
    /// toast context-menu commands as toolbar items on it.
    /// </summary>
    internal class MockToolViewHandlerAsPage : MockBaseViewHandler<Page, ITestFlowToolHandle>
    {
        private NavigationJobPage _navigationJobPage;
        private readonly MockToolJobViewModel _mainViewModel;

        public MockToolViewHandlerAsPage(ITestFlowToolHandle testFlowHandle, MockToolTestFlowView logicView) : base(testFlowHandle, logicView)
        {
            // The view model shares States with the base handler, so its ChangeViewCommand leads
            // to RefreshView pushing the secondary page.
            _mainViewModel = new MockToolJobViewModel(States);
            var jobView = new MockToolJobView();
            var page = new JobPage(jobView);

            _navigationJobPage = new NavigationJobPage(page)
            {
                BindingContext = _mainViewModel
            };
            // Runs in the constructor, so the logic view's handle must be set before this handler
            // is created.
            ChangeMainView(_navigationJobPage);
        }

        public override void Dispose()
        {
            base.Dispose();
            _navigationJobPage = null;
        }

        /// <summary>
        /// Job pops back to the root page, Secondary pushes a new secondary page, and any other
        /// value throws.
        /// </summary>
        public override async Task RefreshView()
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
                    throw new ArgumentOutOfRangeException();
            }
        }

        private async Task DisplayJobPage()
        {
            // Pops one page at a time down to the root: with three pages on the stack it pops
            // twice, and with only the root it does nothing.
            while (_navigationJobPage.Navigation.NavigationStack.Count > 1)
            {
                await _navigationJobPage.Navigation.PopAsync(true);
            }
        }

        private async Task DisplaySecondaryPage()
        {
            // A fresh view model and view are built on every call and bound through the page's
            // BindingContext.
            var vm = new MockSecondaryViewModel(States);
            var view = new MockSecondaryView();
            var page = new ContentPage
            {
                Content = view,
                BindingContext = vm
            };

            await _navigationJobPage.PushAsync(page, true);
        }

        public override void LogEvent(string evt)
        {
            // AddEvent itself moves the insert onto the UI thread, so this may be called from any
            // thread.
            _mainViewModel.AddEvent(evt);
        }

        public override ICommand AddDisplayToastCommand(string message)
        {
            // The toolbar item is added even when the base returns null, in which case it carries
            // no command.
            var command = base.AddDisplayToastCommand(message);
            var toolbarItem = new ToolbarItem
            {
                Text = "TOAST",
                Command = command,
                Order = ToolbarItemOrder.Primary
            };
            _navigationJobPage.ToolbarItems.Add(toolbarItem);

            return command;
        }

        public override ICommand AddDisplayModalPageCommand()
        {
            var command = base.AddDisplayModalPageCommand();
            var toolbarItem = new ToolbarItem
            {
                Text = "TOKEN",
                Command = command,
                Order = ToolbarItemOrder.Primary
            };
            _navigationJobPage.ToolbarItems.Add(toolbarItem);

            return command;
        }

        /// <summary>
        /// The base builds the page and shows it through the handle; it is also pushed as modal
        /// here so CloseModalPage can find it on the ModalStack.
        /// </summary>
        protected override TokenModalPage DisplayModalTokenPage()
        {
            var page = base.DisplayModalTokenPage();
            _navigationJobPage.Navigation.PushModalAsync(page, true);
            return page;
        }

        protected override void CloseModalPage()
        {
            // Pops only when a modal page is present; this override does not call the base, so the
            // handle's CloseModalPage is not invoked.
            if (_navigationJobPage.Navigation.ModalStack.Count > 0)
            {
                _navigationJobPage.Navigation.PopModalAsync(true);
            }
        }
    }

    /// <summary>
    /// Tab page with two fixed label pages, each with a title and an icon.
    /// </summary>
    public class TabbedJobPage : TabbedPage
    {
        public TabbedJobPage(ITestFlowToolHandle handle)
        {
            Children.Add(new ContentPage {Title = "First", Icon="ic_tfm_menu_support.png", Content = new Label {Text="First page"}});
            Children.Add(new ContentPage {Title = "Second", Icon="ic_menu_support.png", Content = new Label {Text="Second page"}});
        }
    }

    internal class TokenModalPage : ContentPage
    {
        /// <summary>
        /// Each info string becomes one row; HasUnevenRows lets rows differ in height.
        /// </summary>
        public TokenModalPage(string[] infos, ICommand closeCommand)
        {
            var listView = new ListView
            {
                HasUnevenRows = true,
                ItemsSource = infos
            };
            var buttonClose = new Button {Text = "Close", Command = closeCommand};
            var layout = new StackLayout {Orientation = StackOrientation.Vertical};
            layout.Children.Add(listView);
            layout.Children.Add(buttonClose);
            Content = layout;
        }
    }

    /// <summary>
    /// Navigation page with a fixed bar background and white bar text.
    /// </summary>
    internal class NavigationJobPage : NavigationPage
    {
        public NavigationJobPage(Page page) : base(page)
        {
            BarBackgroundColor = Color.FromHex("#0069AA");
            BarTextColor = Color.White;
        }

        /// <summary>
        /// Builds its own root page from an empty StackLayout and adds a button that navigates to a
        /// second page.
        /// </summary>
        public NavigationJobPage() : this(new StackLayout())
        {
        }

        /// <summary>
        /// The layout is oriented and wrapped in a root page before the base constructor runs;
        /// afterwards a Navigate button is inserted at index 0 so it is the first child.
        /// </summary>
        protected NavigationJobPage(StackLayout layout) : base(CreateRootPage(layout))
        {
            BarBackgroundColor = Color.FromHex("#0069AA");
            BarTextColor = Color.White;

            // The second page is created once per instance and reused on every button click.
            var secondPage = new ContentPage { Title = "Second", Icon = "ic_tfm_menu_support.png", Content = new Label { Text = "Second page" } };
            var btn = new Button {Text = "Navigate"};
            btn.Clicked += async (sender, args) =>
                           {
                               await PushAsync(secondPage);
                           };
            layout.Children.Insert(0, btn);
        }

        /// <summary>
        /// Static because it runs as a base-constructor argument, before the instance exists.
        /// </summary>
        private static Page CreateRootPage(StackLayout layout)
        {
            layout.Orientation = StackOrientation.Vertical;
            return new ContentPage { Content = layout };
        }
    }

    #endregion

    #region Commands

    /// <summary>
    /// Command that shows a fixed toast message through the handle; it is enabled from construction
    /// and ignores the execute parameter.
    /// </summary>
    internal class ToastCommand : DelegateCommand
    {
        private readonly ITestFlowViewHandle _handle;
        private readonly string _message;

        public ToastCommand(ITestFlowViewHandle handle, string message)
        {
            _handle = handle;
            _message = message;

            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            _handle?.DisplayToast(_message);
        }
    }

    
    #endregion

    #region ViewModels

    /// <summary>
    /// Job-page view model base: a title, a list of logged events, and a command that sets
    /// CurrentView to Secondary, which the view handler turns into a pushed secondary page.
    /// </summary>
    internal abstract class MockBaseJobViewModel : BaseViewModel
    {
        /// <summary>
        /// Property names passed to ChangeProperty; listeners compare
        /// PropertyChangedEventArgs.PropertyName with them.
        /// </summary>
        public static string PropertyTitle = "Title";
        public static string PropertyChangeViewCommand = "ChangeViewCommand";
        public static string PropertyEvents = "Events";

        private string _title;

        public ObservableCollection<string> Events { get; private set; }
        public ICommand ChangeViewCommand { get; private set; }
        public MockApplicationState States { get; private set; }

        protected MockBaseJobViewModel(MockApplicationState states)
        {
            States = states;
            ChangeViewCommand = new DelegateCommand((() => { states.CurrentView = MockApplicationState.ViewState.Secondary; }));
            Events = new ObservableCollection<string>();
        }

        public string Title
        {
            get { return _title; }
            protected set { ChangeProperty(PropertyTitle, value, ref _title); }
        }

        public void AddEvent(string evt)
        {
            // Events is observable and bound to the UI, so the insert is marshalled onto the UI
            // thread.
            TaskRunner.Current.RunOnUiThread(() =>
                                             {
                                                 Events.Add(evt);
                                             });
        }
    }

    /// <summary>
    /// Test job view model: exposes commands that send a fixed verdict, move between tests, iterate
    /// all tests and raise an attention request for the current test, all through the handle set by
    /// Refresh.
    /// </summary>
    internal class MockTestJobViewModel : MockBaseJobViewModel
    {
        public static string PropertyTestInfo = "TestInfo";
        public static string PropertySetTestPassCommand = "SetTestPassCommand";
        public static string PropertySetTestFailCommand = "SetTestFailCommand";
        public static string PropertySetTestUnknownCommand = "SetTestUnknownCommand";
        public static string PropertySetTestAbortedCommand = "SetTestAbortedCommand";
        public static string PropertySetTestInProgressCommand = "SetTestInProgressCommand";
        public static string PropertyGoToPreviousTestCommand = "GoToPreviousTestCommand";
        public static string PropertyGoToNextTestCommand = "GoToNextTestCommand";
        public static string PropertyIterateTestsCommand = "IterateTestsCommand";
        public static string PropertySetAttentionRequestCommand = "SetAttentionRequestCommand";
        public static string PropertyProcessingText = "ProcessingText";

        private ITestInfo _testInfo;
        private string _processingText;

        public MockTestJobViewModel(MockApplicationState states) : base(states)
        {
            // Completed results keep this view model so GetTestFile can attach a file for the
            // current test; InProgress and Aborted results are built without it, so they attach
            // none.
            var resultPassed = new MockResult(this, Verdict.Pass, CompletionStatus.Completed);
            SetTestPassCommand = new SendResultCommand(this, resultPassed);

            var resultFailed = new MockResult(this, Verdict.Fail, CompletionStatus.Completed);
            SetTestFailCommand = new SendResultCommand(this, resultFailed);

            var resultUnknown = new MockResult(this, Verdict.Unknown, CompletionStatus.Completed);
            SetTestUnknownCommand = new SendResultCommand(this, resultUnknown);

            // This value is passed to TaskRunner.Current.Sleep between beginning and committing
            // the transaction.
            var resultInProgress = new MockResult(Verdict.Unknown, CompletionStatus.InProgress) {SleepBeforeCommit = 100000};
            SetTestInProgressCommand = new SendResultCommand(this, resultInProgress);

            var resultAborted = new MockResult(Verdict.Unknown, CompletionStatus.Aborted);
            SetTestAbortedCommand = new SendResultCommand(this, resultAborted);

            SetAttentionRequestCommand = new DelegateCommand(SetAttentionRequest);
            GoToPreviousTestCommand = new DelegateCommand(GoToPreviousTest);
            GoToNextTestCommand = new DelegateCommand(GoToNextTest);
            IterateTestsCommand = new DelegateCommand(IterateTests);
        }

        public ITestFlowTestHandle TestFlowHandle { get; private set; }

        public ITestInfo TestInfo
        {
            get { return _testInfo; }
            private set { ChangeProperty(PropertyTestInfo, value, ref _testInfo); }
        }

        public string ProcessingText
        {
            get { return _processingText; }
            private set { ChangeProperty(PropertyProcessingText, value, ref _processingText); }
        }

        public ICommand SetTestPassCommand { get; private set; }
        public ICommand SetTestFailCommand { get; private set; }
        public ICommand SetTestUnknownCommand { get; private set; }
        public ICommand SetTestAbortedCommand { get; private set; }

        public ICommand SetTestInProgressCommand { get; private set; }

        public ICommand GoToPreviousTestCommand { get; private set; }
        public ICommand GoToNextTestCommand { get; private set; }
        public ICommand IterateTestsCommand { get; private set; }
        public ICommand SetAttentionRequestCommand { get; private set; }

        /// <summary>
        /// The handle is replaced on every call. Only when a different test info arrives is the
        /// view reset to Job, which pops to the root page, and TestInfo set afterwards; its change
        /// notification lets every SendResultCommand recheck CanExecute.
        /// </summary>
        public void Refresh(ITestFlowTestHandle testFlowHandle, ITestInfo testInfo)
        {
            TestFlowHandle = testFlowHandle;

            if (TestInfo != testInfo)
            {
                States.CurrentView = MockApplicationState.ViewState.Job;
                TestInfo = testInfo;
            }
        }

        private void GoToPreviousTest()
        {
            TestFlowHandle?.GoToPreviousTest();
        }

        private void GoToNextTest()
        {
            TestFlowHandle?.GoToNextTest();
        }

        private void IterateTests()
        {
            // Runs off the UI thread because it sleeps between tests. The loop reads Current
            // before any MoveNext, so it expects the enumerator to start on the first test, and it
            // stops when Current becomes null; each test stays in ProcessingText for one
            // Sleep(500).
            TaskRunner.Current.RunNotOnUiThread(() =>
                                                {
                                                    if (TestFlowHandle == null)
                                                        return;

                                                    var testInfos = TestFlowHandle.GetTestsEnumerator();
                                                    while (testInfos.Current != null)
                                                    {
                                                        ProcessingText = "GUID: " + testInfos.Current.TestProperties.UniqueId + "\u00AD\nName: " +  testInfos.Current.TestProperties.DisplayName + "\u00AD\n";
                                                        TaskRunner.Current.Sleep(500);
                                                        testInfos.MoveNext();
                                                    }
                                                    // Cleared once the last test has been shown.
                                                    ProcessingText = string.Empty;
                                                    testInfos.Dispose();
                                                });
        }

        private void SetAttentionRequest()
        {
            TestFlowHandle?.SetAttentionRequest(TestInfo);
        }
    }

    internal class MockToolJobViewModel : MockBaseJobViewModel
    {
        public MockToolJobViewModel(MockApplicationState states) : base(states)
        {
            Title = "Tool view";
        }
    }


    #endregion

    /// <summary>
    /// State shared by a handler and its view models; each setter goes through ChangeProperty so
    /// MockBaseViewHandler can react to the property names below.
    /// </summary>
    internal class MockApplicationState : BaseViewModel
    {
        public static string PropertyCurrentView = "CurrentView";
        public static string PropertyCurrentModal = "CurrentModal";

        private ViewState _currentState;
        private ModalState _currentModal;

        public MockApplicationState()
        {
            // Runs before MockBaseViewHandler subscribes, so these initial values trigger no
            // refresh.
            CurrentView = ViewState.Job;
            CurrentModal = ModalState.None;
        }


        public ViewState CurrentView
        {
            get { return _currentState; }
            set { ChangeProperty(PropertyCurrentView, value, ref _currentState); }
        }

        public ModalState CurrentModal
        {
            get { return _currentModal; }
            set { ChangeProperty(PropertyCurrentModal, value, ref _currentModal); }
        }


        public enum ModalState
        {
            None,
            Token
        }

        public enum ViewState
        {
            Job,
            Secondary
        }
    }

    /// <summary>
    /// Holds the verdict and completion status to write, the time to wait before commit, and
    /// optionally a view model used to attach a result file.
    /// </summary>
    internal class MockResult
    {
        private readonly MockTestJobViewModel _jobViewModel;

        public Verdict Verdict { get; private set; }
        public CompletionStatus CompletionStatus { get; private set; }

        public int SleepBeforeCommit { get; set; }

        public MockResult(Verdict verdict, CompletionStatus status) : this(null, verdict, status)
        {
        }

        public MockResult(MockTestJobViewModel jobViewModel, Verdict verdict, CompletionStatus status)
        {
            _jobViewModel = jobViewModel;
            Verdict = verdict;
            CompletionStatus = status;
            SleepBeforeCommit = 0;
        }

        /// <summary>
        /// Returns null when there is no view model, no current test info, or no embedded resource
        /// named like jsonTestMock.json; otherwise it copies that resource into the test's
        /// workspace.
        /// </summary>
        public TestFile GetTestFile()
        {
            if (_jobViewModel == null)
                return null;

            var info = _jobViewModel.TestInfo;
            if (info == null)
                return null;

            var assembly = GetType().GetTypeInfo().Assembly;
            var names = assembly.GetManifestResourceNames();
            // Manifest resource names carry a namespace and folder prefix, so the first name
            // containing the file name is taken.
            var fullResourcePath = names.FirstOrDefault(x => x.Contains("jsonTestMock.json"));
            if (string.IsNullOrEmpty(fullResourcePath))
                return null;

            // A new GUID names each file, e.g. workspace "ws" combined with the GUID gives
            // "ws/<guid>", and ".json" is appended after Path.Combine.
            var file = new TestFile
                       {
                           FilePath = Path.Combine(info.WorkspacePath, Guid.NewGuid().ToString()) + ".json",
                       };

            // FileMode.Create creates the file or truncates an existing one.
            using (var fout = File.Open(file.FilePath, FileMode.Create, FileAccess.Write))
            {
                using (var fin = assembly.GetManifestResourceStream(fullResourcePath))
                {
                    fin.CopyTo(fout);
                }
            }

            return file;
        }
    }

    #region Commands

    /// <summary>
    /// Writes the mock result into the current test through a test transaction; enabled only while
    /// the view model has a TestInfo.
    /// </summary>
    internal class SendResultCommand : ExecutingDelegateCommand
    {
        private readonly MockTestJobViewModel _jobViewModel;
        private readonly MockResult _mockResult;

        public SendResultCommand(MockTestJobViewModel jobViewModel, MockResult mockResult) : base(true)
        {
            _jobViewModel = jobViewModel;
            _mockResult = mockResult;
            // Subscribes so that a change of TestInfo re-raises CanExecuteChanged.
            _jobViewModel.PropertyChanged += JobViewModelOnPropertyChanged;
        }

        private void JobViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == MockTestJobViewModel.PropertyTestInfo)
            {
                RaiseCanExecuteChanged();
            }
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return _jobViewModel.TestInfo != null;
        }
        
        /// <summary>
        /// Order: begin the transaction, wait SleepBeforeCommit, set verdict, status and files,
        /// commit, then show a toast such as "New verdict : Pass". The handle is read from the view
        /// model, where Refresh sets it together with TestInfo.
        /// </summary>
        protected override void ExecuteInternal(object parameter)
        {
            var info = _jobViewModel.TestInfo;
            var handle = _jobViewModel.TestFlowHandle;
            var properties = info.TestProperties;


            var transaction = handle.BeginTestTransaction(info);
            TaskRunner.Current.Sleep(_mockResult.SleepBeforeCommit);
            properties.Results.Verdict = _mockResult.Verdict;
            properties.Results.CompletionStatus = _mockResult.CompletionStatus;
            // A new list replaces any files from an earlier result, so at most the one file from
            // GetTestFile is attached.
            properties.Results.Files = new List<TestFlowMobile.SDK.TestFile>();

            var file = _mockResult.GetTestFile();
            if (file != null)
                properties.Results.Files.Add(file);

            transaction.Commit();

            handle.DisplayToast("New verdict : " + _mockResult.Verdict);
        }
    }

    #endregion
}
