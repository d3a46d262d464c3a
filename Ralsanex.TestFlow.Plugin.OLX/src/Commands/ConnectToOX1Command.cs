/*
 * A command that, when allowed, pushes the detector view as a modal state through the shared
 * ApplicationStates. ChangeCanExecute is called with true once at construction, and CanExecute is
 * rechecked before acting.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public class ConnectToOX1Command : DelegateCommand
    {
        private readonly ApplicationStates appStates;

        public ConnectToOX1Command(ApplicationStates appStates) : base()
        {
            this.appStates = appStates;
            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }

            appStates.PushModalState(ApplicationStates.ModalPage.DetectorView);
        }
    }
}
