/*
 * Base for commands that disable themselves while running. CanExecute combines a running flag with
 * the subclass check. Execute either runs the subclass work inline or hands it to TaskRunner for a
 * non-UI thread, as chosen at construction.
 */
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public abstract class ExecutingDelegateCommand: DelegateCommand
    {
        /// <summary>
        /// Volatile because it can be written on a worker thread and read from the UI thread by
        /// CanExecute.
        /// </summary>
        private volatile bool _executing;
        private bool _executeNotOnUiThread;

        protected abstract bool CanExecuteInternal(object parameter);

        protected abstract void ExecuteInternal(object parameter);

        protected ExecutingDelegateCommand() : this(false)
        {
        }

        protected ExecutingDelegateCommand(bool executeNotOnUiThread)
        {
            SetExecuteNotOnUiThread(executeNotOnUiThread);
        }

        protected void SetExecuteNotOnUiThread(bool executeNotOnUiThread)
        {
            _executeNotOnUiThread = executeNotOnUiThread;
        }

        public override bool CanExecute(object parameter)
        {
            return !_executing && CanExecuteInternal(parameter);
        }

        /// <summary>
        /// Rechecks CanExecute, so a call made while already running, or while the subclass check
        /// fails, is silently ignored.
        /// </summary>
        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            
            if (_executeNotOnUiThread)
            {
                TaskRunner.Current.RunNotOnUiThread(() => ExecutePrivate(parameter));
            }
            else
            {
                ExecutePrivate(parameter);
            }
        }

        private void ExecutePrivate(object parameter)
        {
            // CanExecuteChanged is raised on both sides, so bound controls disable at the start
            // and re-enable in the finally, even when ExecuteInternal throws.
            _executing = true;
            RaiseCanExecuteChanged();
            try
            {
                ExecuteInternal(parameter);
            }
            finally
            {
                _executing = false;
                RaiseCanExecuteChanged();
            }
        }
    }
}
