/*
 * Gives manual-result view models a Cancel and a Next command to bind to. The constructor builds
 * each command with a reference to its owning view model. Each command always reports that it can
 * run, and on Execute it calls the matching abstract method, so the subclass decides what Cancel
 * and Next do.
 */
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult
{
    public abstract class BaseManualResultViewModel : Base.BaseViewModel
    {
        protected abstract void Cancel();
        protected abstract void Next();


        internal ICommand CancelCommand { get; }
        internal ICommand NextCommand { get; }

        protected BaseManualResultViewModel(IMessageHub messageHub) : base(messageHub)
        {
            // No subclass code runs while the commands are built here; Next and Cancel are reached
            // only when a command executes.
            NextCommand = new NextButtonCommand(this);
            CancelCommand = new CancelButtonCommand(this);
        }


        private sealed class NextButtonCommand : DelegateCommand
        {
            private readonly BaseManualResultViewModel viewModel;

            public NextButtonCommand(BaseManualResultViewModel viewModel)
            {
                this.viewModel = viewModel;
            }

            /// <summary>
            /// Always true, so this command never disables its bound button.
            /// </summary>
            public override bool CanExecute(object parameter)
            {
                return true;
            }

            public override void Execute(object parameter)
            {
                viewModel.Next();
            }
        }

        private sealed class CancelButtonCommand : DelegateCommand
        {
            private readonly BaseManualResultViewModel viewModel;

            public CancelButtonCommand(BaseManualResultViewModel viewModel)
            {
                this.viewModel = viewModel;
            }
            public override bool CanExecute(object parameter)
            {
                return true;
            }

            public override void Execute(object parameter)
            {
                viewModel.Cancel();
            }
        }
        
    }
}
