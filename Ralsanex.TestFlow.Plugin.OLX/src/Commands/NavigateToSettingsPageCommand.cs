/*
 * Opens the device settings modal only when CanExecute is true, a result service with a session
 * exists, and no modal page is open; any failed condition makes the tap a silent no-op. The checks
 * short-circuit, so Session is read only after the service is known to be non-null.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public class NavigateToSettingsPageCommand : DelegateCommand
    {
        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService resultService;

        public NavigateToSettingsPageCommand(ApplicationStates appStates, IOffJobResultService resultService) : base()
        {
            this.appStates = appStates;
            this.resultService = resultService;
            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter) || resultService == null || resultService.Session == null || appStates.GetNavigationPage().Navigation.ModalStack.Count != 0)
            {
                return;
            }

            appStates.PushModalState(ApplicationStates.ModalPage.DeviceSettings);
        }
    }
}
