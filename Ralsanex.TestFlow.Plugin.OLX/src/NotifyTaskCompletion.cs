using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.Olx
{
    /// <summary>
    /// Watches a task and raises property-changed notifications when the task completes.
    /// </summary>
    public sealed class NotifyTaskCompletion<TResult> : INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyTaskCompletion{TResult}"/> class.
        /// </summary>
        /// <param name="task">The task to monitor.</param>
        public NotifyTaskCompletion(Task<TResult> task)
        {
            // Task is set even when the task has already finished, so every getter works without
            // any notification having fired.
            Task = task;
            // An already-completed task gets no watcher, because nothing will change after
            // construction.
            if (!task.IsCompleted)
            {
                // The returned task is discarded on purpose. Its faults are absorbed inside
                // WatchTaskAsync, so nothing surfaces as unobserved.
                var _ = WatchTaskAsync(task);
            }
        }
        private async Task WatchTaskAsync(Task task)
        {
            try
            {
                // The exception is swallowed here because the fault is exposed through IsFaulted,
                // Exception and ErrorMessage instead.
                await task;
            }
            catch
            {
            }
            // The handler is copied to a local first, so an unsubscribe during the raises cannot
            // null it out midway.
            var propertyChanged = PropertyChanged;
            // If no one has subscribed by the time the task ends, no notifications are raised at
            // all.
            if (propertyChanged == null)
                return;
            propertyChanged(this, new PropertyChangedEventArgs("Status"));
            propertyChanged(this, new PropertyChangedEventArgs("IsCompleted"));
            propertyChanged(this, new PropertyChangedEventArgs("IsNotCompleted"));
            // Only the properties for the final state are raised. A canceled task never raises
            // Result or the error properties.
            if (task.IsCanceled)
            {
                propertyChanged(this, new PropertyChangedEventArgs("IsCanceled"));
            }
            else if (task.IsFaulted)
            {
                propertyChanged(this, new PropertyChangedEventArgs("IsFaulted"));
                propertyChanged(this, new PropertyChangedEventArgs("Exception"));
                propertyChanged(this, new PropertyChangedEventArgs("InnerException"));
                propertyChanged(this, new PropertyChangedEventArgs("ErrorMessage"));
            }
            else
            {
                propertyChanged(this, new PropertyChangedEventArgs("IsSuccessfullyCompleted"));
                propertyChanged(this, new PropertyChangedEventArgs("Result"));
            }
        }
        /// <summary>
        /// Gets the task.
        /// </summary>
        public Task<TResult> Task { get; private set; }
        /// <summary>
        /// Gets the result.
        /// </summary>
        public TResult Result
        {
            get
            {
                // Returns default instead of reading Task.Result, which would block or throw on a
                // pending, faulted or canceled task.
                return (Task.Status == TaskStatus.RanToCompletion) ?
                    Task.Result : default(TResult);
            }
        }
        /// <summary>
        /// Gets the status.
        /// </summary>
        public TaskStatus Status { get { return Task.Status; } }
        /// <summary>
        /// Determines wether the task is completed.
        /// </summary>
        public bool IsCompleted { get { return Task.IsCompleted; } }
        /// <summary>
        /// Determines wether the task is not completed.
        /// </summary>
        public bool IsNotCompleted { get { return !Task.IsCompleted; } }
        /// <summary>
        /// Determines wether the task was completed successfully.
        /// </summary>
        public bool IsSuccessfullyCompleted
        {
            get
            {
                return Task.Status == TaskStatus.RanToCompletion;
            }
        }
        /// <summary>
        /// Determines wether the task has been canceled.
        /// </summary>
        public bool IsCanceled
        {
            get { return Task.IsCanceled; }
        }
        /// <summary>
        /// Determines wether the task faulted.
        /// </summary>
        public bool IsFaulted { get { return Task.IsFaulted; } }
        /// <summary>
        /// The exception that caused the task to fault.
        /// </summary>
        public AggregateException Exception { get { return Task.Exception; } }
        /// <summary>
		/// Returns the inner exception.
		/// </summary>
		public Exception InnerException
        {
            get
            {
                // This is null unless the task faulted.
                return (Exception == null) ? null : Exception.InnerException;
            }
        }
        /// <summary>
		/// Gets the error message.
		/// </summary>
		public string ErrorMessage
        {
            get
            {
                // Null when there is no inner exception, so a binding can treat null as "no
                // error".
                return (InnerException == null) ? null : InnerException.Message;
            }
        }
        /// <summary>
        /// Property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
