#region References
using System;
using System.Windows.Input;
#endregion
namespace Ralsanex.Mvvm {
    /// <summary>
    /// ICommand that runs an action (or an overridden Execute) and keeps its own can-execute state.
    /// </summary>
    public class DelegateCommand : ICommand {
        readonly Action _execute;
        bool _canExecute = true;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand() {
        }

        public DelegateCommand(Action execute) {
            _execute = execute;
        }

        public virtual bool CanExecute(object parameter) {
            return _canExecute;
        }

        public virtual void Execute(object parameter) {
            _execute?.Invoke();
        }

        /// <summary>
        /// Sets the can-execute state and raises CanExecuteChanged when it changes.
        /// </summary>
        public void ChangeCanExecute(bool canExecute) {
            if(_canExecute == canExecute) {
                return;
            }
            _canExecute = canExecute;
            RaiseCanExecuteChanged();
        }

        public void RaiseCanExecuteChanged() {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
