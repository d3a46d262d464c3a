/*
 * Opens the manual result entry modal by resolving ManualResultViewModel from the IoC container
 * and resetting it to its default result type and contents. It then pushes the ManualResult modal
 * state.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult;

namespace Ralsanex.TestFlow.Plugin.Opm.Commands
{
    public sealed class ManualEntryCommand : DelegateCommand
    {
        private readonly ApplicationStates appStates;

        public ManualEntryCommand(ApplicationStates appStates)
        {
            this.appStates = appStates;
            this.ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            // Disables the command before navigating; within this class it is enabled again only
            // at construction.
            ChangeCanExecute(false);
            ManualResultViewModel viewModel = Factory.IocInstance.Get<ManualResultViewModel>();
            viewModel.SetDefaultResultType();
            viewModel.PopulateCollection(false);
            appStates.PushModalState(ApplicationStates.ModalPage.ManualResult);
        }
    }
}
