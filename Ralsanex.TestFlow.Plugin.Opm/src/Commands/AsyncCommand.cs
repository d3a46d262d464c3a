/*
 * Wraps a task-returning delegate as an ICommand that reports itself as not executable while a run
 * is in flight. It raises CanExecuteChanged on the main thread before and after each run. Execute,
 * ExecuteIfCan and ExecuteAsyncIfCan all go through ExecuteAsync, which alone sets and clears the
 * in-progress flag. The non-generic AsyncCommand fixes the parameter type to object.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Commands
{
    public class AsyncCommand<T> : IAsyncCommand
    {
        private readonly Func<T, bool> canExecute;
        private readonly Func<T, Task> execute;
        /// <summary>
        /// True from the start of ExecuteAsync until its finally block; while true, CanExecute
        /// returns false whatever the predicate says.
        /// </summary>
        private bool executionInProgress;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(Func<T, Task> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException("execute");
        }

        /// <summary>
        /// The wrapping lambda ignores the parameter and is itself never null, so the chained
        /// constructor accepts it; this body is where a null execute actually throws.
        /// </summary>
        public AsyncCommand(Func<Task> execute) : this(o => execute())
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
        }

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute) : this(execute)
        {
            this.canExecute = canExecute ?? throw new ArgumentNullException("canExecute");
        }

        /// <summary>
        /// As above, the chained constructor only sees the non-null wrapping lambdas, so the null
        /// checks for both arguments happen here.
        /// </summary>
        public AsyncCommand(Func<Task> execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            if (canExecute == null)
            {
                throw new ArgumentNullException("canExecute");
            }
        }

        /// <summary>
        /// The parameter is cast to T before the predicate runs, so an argument of another type
        /// throws InvalidCastException instead of returning false.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return !executionInProgress && (canExecute == null || canExecute((T)parameter));
        }

        /// <summary>
        /// Being async void, an exception from the delegate is rethrown on the captured
        /// synchronization context rather than handed back to the caller.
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

        /// <summary>
        /// Does nothing if a run is in progress or the predicate rejects the parameter.
        /// </summary>
        public void ExecuteIfCan(object parameter)
        {
            if (CanExecute(parameter))
            {
                Execute(parameter);
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged after setting the flag and again in finally, so listeners see
        /// false during the run and true afterwards even when the delegate throws.
        /// </summary>
        private async Task ExecuteAsync(object parameter)
        {
            executionInProgress = true;
            ChangeCanExecute();

            try
            {
                await execute((T)parameter);
            }
            finally
            {
                executionInProgress = false;
                ChangeCanExecute();
            }
        }

        /// <summary>
        /// Unlike ExecuteIfCan, returns the task, so callers can await completion and observe
        /// exceptions.
        /// </summary>
        public async Task ExecuteAsyncIfCan(object parameter)
        {
            if (CanExecute(parameter))
            {
                await ExecuteAsync(parameter);
            }
        }

        /// <summary>
        /// When called off the main thread the event is posted, so listeners may receive it after
        /// the flag has already changed again.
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
        public AsyncCommand(Func<object, Task> execute) : base(execute) { }
        public AsyncCommand(Func<Task> execute) : base(execute) { }
        public AsyncCommand(Func<object, Task> execute, Func<object, bool> canExecute) : base(execute, canExecute) { }
        public AsyncCommand(Func<Task> execute, Func<bool> canExecute) : base(execute, canExecute) { }
    }
}
