/*
 * Opens the device settings modal page only when the command is enabled, a result service with an
 * open session exists, and no other modal page is on the stack. Any failed condition returns
 * silently without feedback.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.State;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public class NavigateToSettingsPageCommand : DelegateCommand
    {
        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService resultService;

        public NavigateToSettingsPageCommand(ApplicationStates appStates, IOffJobResultService resultService)
        {
            this.appStates = appStates;
            this.resultService = resultService;
            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            // The conditions short-circuit from left to right, so Session is read only after the
            // service is known to be non-null.
            if (!CanExecute(parameter) || resultService == null || resultService.Session == null ||
                appStates.GetNavigationPage().Navigation.ModalStack.Count != 0)
            {
                return;
            }

            appStates.PushModalState(ApplicationStates.ModalPage.DeviceSettings);
        }
    }
}
