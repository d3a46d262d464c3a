/*
 * Opens an extension's tool. Initialize stores the extension and fetches its tool view proxy.
 * Execution is allowed once an extension is set. It checks the extension's permissions through the
 * dialog service, then builds and enters a fresh ToolExtensionViewModel, then hands this command
 * to the application states as the current tool command. Initialize has to come first, because
 * CanExecuteInternal stays false while Extension is null.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Extensions;
using Ralsanex.TestFlowNGMobile.BusinessLogic.SDK;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Opens the tool view of the extension set by Initialize (off-job tools of the side menu),
    /// after its permissions are granted.
    /// </summary>
    public class OpenToolExtensionCommand : ExecutingDelegateCommand
    {
        private readonly ApplicationStates _appStates;
        private readonly ViewModelFactory _viewModelFactory;
        private readonly TestFlowDialogService _dialogService;

        public OpenToolExtensionCommand(ApplicationStates appStates, ViewModelFactory viewModelFactory, TestFlowDialogService dialogService) : base(true)
        {
            _appStates = appStates;
            _viewModelFactory = viewModelFactory;
            _dialogService = dialogService;
        }

        public TestExtensionProxy Extension { get; private set; }

        public TestFlowToolViewProxy ToolView { get; private set; }

        public ToolExtensionViewModel ViewModel { get; private set; }

        public void Initialize(TestExtensionProxy extension)
        {
            Extension = extension;
            // The proxy is fetched once per Initialize call, and every later execution hands this
            // same proxy to its new view model.
            ToolView = extension.GetToolViewProxy();
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return Extension != null;
        }

        protected override void ExecuteInternal(object parameter)
        {
            // The tool already open is only asked again; the state keeps its view model.
            if (_appStates.CurrentToolCommand != this)
            {
                // When the permission check fails, the return leaves ViewModel and the current
                // tool unchanged and pushes nothing.
                if (!ExtensionPermissionObserver.ValidateExtensionPermission(Extension, _dialogService))
                {
                    return;
                }

                ViewModel = _viewModelFactory.Get<ToolExtensionViewModel>();
                ViewModel.Initialize(Extension, ToolView);
                // Wait blocks the calling thread until Enter finishes, so the command is pushed
                // only after the view model has entered.
                ViewModel.Enter().Wait();
            }

            _appStates.PushToolCommand(this);
        }
    }
}
