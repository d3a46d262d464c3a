/*
 * Gives each creation step a Next and a Cancel command for the view to bind to, while leaving what
 * those buttons do to the derived class. The constructor wraps the instance in two private command
 * objects, and executing either one calls back into the protected abstract Next or Cancel. A
 * derived step therefore only overrides those two methods. Neither command ever reports itself as
 * unavailable.
 */
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Commands;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    /// <summary>
    /// Base creation view model.
    /// </summary>
    public abstract class BaseCreationViewModel : BaseViewModel
    {
        /// <summary>Cancel command property.</summary>
        public static readonly string PropertyCancelCommand = "CancelCommand";

        /// <summary>Next command property.</summary>
        public static readonly string PropertyNextCommand = "NextCommand";

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Gets the next command.
        /// </summary>
        public ICommand NextCommand { get; private set; }

        /// <summary>
        /// Base Creation View Model.
        /// </summary>
        protected BaseCreationViewModel()
        {
            // Passing this lets the nested command classes reach the protected abstract methods,
            // and each command keeps a reference to this view model for as long as the command
            // lives.
            NextCommand = new NextButtonCommand(this);
            CancelCommand = new CancelButtonCommand(this);
        }

        /// <summary>
        /// Cancel use case.
        /// </summary>
        protected abstract void Cancel();

        /// <summary>
        /// Next use case.
        /// </summary>
        protected abstract void Next();
        
        #region NextButtonCommand class

        /// <summary>
        /// Nested inside the base class so it can call the protected Next of the view model it
        /// wraps.
        /// </summary>
        private class NextButtonCommand : ExecutingDelegateCommand
        {
            private readonly BaseCreationViewModel viewModel;

            public NextButtonCommand(BaseCreationViewModel viewModel)
                : base(true)
            {
                this.viewModel = viewModel;
            }

            /// <summary>
            /// Returning true unconditionally keeps Next enabled even when nothing is selected, so
            /// each derived Next must handle that case itself, as TemplateListViewModel does by
            /// returning early.
            /// </summary>
            protected override bool CanExecuteInternal(object parameter)
            {
                return true;
            }

            protected override void ExecuteInternal(object parameter)
            {
                viewModel.Next();
            }
        }

        #endregion

        #region CancelButtonCommand class

        private class CancelButtonCommand : ExecutingDelegateCommand
        {
            private readonly BaseCreationViewModel viewModel;

            public CancelButtonCommand(BaseCreationViewModel viewModel)
                : base(true)
            {
                this.viewModel = viewModel;
            }

            /// <summary>
            /// As with Next, Cancel is always available; any guard belongs in the derived Cancel.
            /// </summary>
            protected override bool CanExecuteInternal(object parameter)
            {
                return true;
            }

            protected override void ExecuteInternal(object parameter)
            {
                viewModel.Cancel();
            }
        }

        #endregion
    }
}
