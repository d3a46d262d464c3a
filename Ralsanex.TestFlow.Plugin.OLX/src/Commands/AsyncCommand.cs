/*
 * Wraps an asynchronous delegate as an ICommand that disables itself while it runs. ExecuteAsync
 * sets an in-progress flag, raises CanExecuteChanged, awaits the delegate and clears the flag in a
 * finally block. CanExecute combines that flag with an optional predicate, so ExecuteIfCan and
 * ExecuteAsyncIfCan refuse a second start until the first run finishes. The non-generic
 * AsyncCommand fixes the parameter type to object.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsyncIfCan(object parameter);

        void ExecuteIfCan(object parameter);
    }

    public class AsyncCommand<T> : IAsyncCommand
    {
        private readonly Func<T, bool> _canExecute;
        private readonly Func<T, Task> _execute;
        /// <summary>
        /// Set only by ExecuteAsync. It is true from before the delegate starts until after it ends
        /// or throws, which makes CanExecute false in between.
        /// </summary>
        private bool _executionInProgress;
        public event EventHandler CanExecuteChanged;

        public AsyncCommand(Func<T, Task> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        /// <summary>
        /// The lambda passed to the chained constructor is never null, so that constructor cannot
        /// catch a null execute. The check in this body does, because the lambda is only invoked
        /// later.
        /// </summary>
        public AsyncCommand(Func<Task> execute) : this(o => execute())
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }
        }

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute) : this(execute)
        {
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        /// <summary>
        /// As in the single-delegate overload, the wrapping lambdas are non-null, so null arguments
        /// are caught here in the body.
        /// </summary>
        public AsyncCommand(Func<Task> execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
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

        /// <summary>
        /// The parameter is cast to T only when a predicate exists. A parameter of another type
        /// then throws InvalidCastException.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return !_executionInProgress && (_canExecute == null || _canExecute((T)parameter));
        }

        /// <summary>
        /// Starts the work without consulting CanExecute. Callers that must respect the running
        /// flag use ExecuteIfCan or ExecuteAsyncIfCan.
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
            _executionInProgress = true;
            ChangeCanExecute();
            try
            {
                await _execute((T)parameter);
            }
            finally
            {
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

        /// <summary>
        /// Raises CanExecuteChanged on the main thread. From a background thread the invoke is
        /// queued with BeginInvokeOnMainThread and runs later; on the main thread it runs
        /// immediately.
        /// </summary>
        public void ChangeCanExecute()
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                });
            }
            else
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class AsyncCommand : AsyncCommand<object>
    {
        public AsyncCommand(Func<object, Task> execute) : base(execute)
        {
        }

        public AsyncCommand(Func<Task> execute) : base(execute)
        {
        }

        public AsyncCommand(Func<object, Task> execute, Func<object, bool> canExecute) : base(execute, canExecute)
        {
        }

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute) : base(execute, canExecute)
        {
        }
    }
}
