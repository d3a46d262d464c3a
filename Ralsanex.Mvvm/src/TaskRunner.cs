#region References
using System;
using System.Threading.Tasks;
#endregion
namespace Ralsanex.Mvvm {
    /// <summary>
    /// Runs work on or off the UI thread; Current is set by the platform initializer.
    /// </summary>
    public abstract class TaskRunner {
        public static TaskRunner Current { get; protected set; }

        public abstract void RunOnUiThread(Action action);
        public abstract Task RunNotOnUiThread(Action action);
        public abstract Task RunNotOnUiThread(Func<Task> action);
        public abstract Task<T> RunNotOnUiThread<T>(Func<T> function);
        public abstract void Run(Action action);
        public abstract void Sleep(int milliseconds);
    }
}
