/*
 * Opens the device settings modal only when a result service with a device session exists and no
 * modal page is on the navigation stack; otherwise Execute returns without feedback.
 */
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlow.Plugin.Opm.Commands
{
    /// <summary>
    /// Command to Display the Device Settings
    /// </summary>
    class SettingPx1Command : DelegateCommand
    {
        private readonly ApplicationStates appStates;

        /// <summary>
        /// Off-job result service
        /// </summary>
        private readonly IOffJobResultService resultService = null;

        public SettingPx1Command(
                ApplicationStates appStates,
                IOffJobResultService resultService)
        {
            this.appStates = appStates;
            this.resultService = resultService;
            this.ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            // The short-circuit order matters: resultService is checked for null before Session is
            // read, and the modal stack check runs last.
            if (!CanExecute(parameter) ||
                resultService == null ||
                resultService.Session == null ||
                appStates.GetNavigationPage().Navigation.ModalStack.Count != 0)
            {
                return;
            }

            appStates.PushModalState(ApplicationStates.ModalPage.DeviceSettings);
        }
    }
}
