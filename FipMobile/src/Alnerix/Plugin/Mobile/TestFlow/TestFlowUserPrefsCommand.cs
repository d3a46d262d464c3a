/*
 * Command that is enabled from construction and, when executed, sets the modal state to
 * TestFlowUserPrefs, which TestFlowViewAdapater.GetPage maps to the modal preferences page.
 */
using FipApp.States;
using Ralsanex.Mvvm;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    class TestFlowUserPrefsCommand : DelegateCommand
    {
        private readonly ApplicationStatesSubject _applicationStates;

        public TestFlowUserPrefsCommand(ApplicationStatesSubject applicationStates)
        {
            _applicationStates = applicationStates;

            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;

            _applicationStates.SetModalState(ModalState.TestFlowUserPrefs);
        }
    }
}
