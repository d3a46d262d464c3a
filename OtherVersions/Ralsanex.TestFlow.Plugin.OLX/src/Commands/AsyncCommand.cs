/*
 * Wraps a task-returning delegate as a Xamarin.Forms-bindable command that reports itself
 * non-executable while its task runs. Execute and ExecuteAsyncIfCan both lead into ExecuteAsync,
 * which sets the in-progress flag, raises CanExecuteChanged, awaits the delegate and clears the
 * flag in a finally block. CanExecuteChanged is raised on the main thread, and is posted there
 * when triggered from another thread. The non-generic AsyncCommand fixes T to object.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public class AsyncCommand<T> : IAsyncCommand
    {
        private readonly Func<T, bool> _canExecute;
        private readonly Func<T, Task> _execute;
        /// <summary>
        /// True only between the start of ExecuteAsync and its finally block, so CanExecute refuses
        /// a second run while the first is still awaited.
        /// </summary>
        private bool _executionInProgress;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(Func<T, Task> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public AsyncCommand(Func<Task> execute)
            : this(o => execute())
        {
            // The chained constructor receives a lambda that is never null, so a null execute
            // would only fail when invoked; this check rejects it at construction instead.
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }
        }

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute)
            : this(execute)
        {
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute)
            : this(o => execute(), o => canExecute())
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            if (canExecute == null)
            {
                throw new ArgumentNullException(nameof(canExecute));
            }
        }

        public bool CanExecute(object parameter)
        {
            // The parameter is cast to T, so a parameter of another type throws
            // InvalidCastException, and null throws when T is a value type. Without a predicate
            // only the in-progress flag decides.
            return !_executionInProgress && (_canExecute == null || _canExecute((T)parameter));
        }

        /// <summary>
        /// Does not consult CanExecute. Because the method is async void, a rethrown exception is
        /// raised on the captured synchronization context rather than returned to the caller.
        /// </summary>
        public async void Execute(object parameter)
        {
            try
            {
                await ExecuteAsync(parameter);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void ExecuteIfCan(object parameter)
        {
            if (CanExecute(parameter))
            {
                Execute(parameter);
            }
        }

        private async Task ExecuteAsync(object parameter)
        {
            // The flag is set before the event is raised, so handlers that query CanExecute
            // already see false.
            _executionInProgress = true;
            ChangeCanExecute();

            try
            {
                await _execute((T)parameter);
            }
            finally
            {
                // Runs even when the delegate throws, so the command is re-enabled after a failed
                // run.
                _executionInProgress = false;
                ChangeCanExecute();
            }
        }

        public async Task ExecuteAsyncIfCan(object parameter)
        {
            if (CanExecute(parameter))
            {
                await ExecuteAsync(parameter);
            }
        }

        public void ChangeCanExecute()
        {
            // Off the main thread the event is posted asynchronously, so it fires after this
            // method has returned.
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
            }
            else
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public sealed class AsyncCommand : AsyncCommand<object>
    {
        public AsyncCommand(Func<object, Task> execute)
            : base(execute)
        { }

        public AsyncCommand(Func<Task> execute)
            : base(execute)
        { }

        public AsyncCommand(Func<object, Task> execute, Func<object, bool> canExecute)
            : base(execute, canExecute)
        { }

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute)
            : base(execute, canExecute)
        { }
    }
}
