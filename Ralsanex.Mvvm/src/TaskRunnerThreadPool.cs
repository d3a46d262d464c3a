#region References
using System;
using System.Threading;
using System.Threading.Tasks;
#endregion
namespace Ralsanex.Mvvm {
    /// <summary>
    /// TaskRunner that hands UI work to the platform's synchronizer and other work to the thread
    /// pool.
    /// </summary>
    public class TaskRunnerThreadPool : TaskRunner {
        readonly IUiThreadSynchronizer _synchronizer;

        TaskRunnerThreadPool(IUiThreadSynchronizer synchronizer) {
            _synchronizer = synchronizer;
        }

        /// <summary>
        /// Creates the runner and makes it TaskRunner.Current.
        /// </summary>
        public static TaskRunnerThreadPool Create(IUiThreadSynchronizer synchronizer) {
            var runner = new TaskRunnerThreadPool(synchronizer);
            Current = runner;
            return runner;
        }

        /// <summary>
        /// Runs at once when already on the UI thread, else posts the action to it.
        /// </summary>
        public override void RunOnUiThread(Action action) {
            if(_synchronizer.IsOnUiThread()) {
                action();
            }
            else {
                _synchronizer.RunOnUiThread(action);
            }
        }

        /// <summary>
        /// Runs at once when already off the UI thread (so a worker that asks for more background
        /// work sees it done on return; a failure stays in the returned task), else on the pool.
        /// </summary>
        public override Task RunNotOnUiThread(Action action) {
            return _synchronizer.IsOnUiThread() ? Task.Run(action) : RunHere(() => { action(); return Task.CompletedTask; });
        }

        public override Task RunNotOnUiThread(Func<Task> action) {
            return _synchronizer.IsOnUiThread() ? Task.Run(action) : RunHere(action);
        }

        public override Task<T> RunNotOnUiThread<T>(Func<T> function) {
            return _synchronizer.IsOnUiThread() ? Task.Run(function) : RunHere(() => Task.FromResult(function()));
        }

        static Task RunHere(Func<Task> action) {
            try {
                return action();
            }
            catch(Exception exception) {
                return Task.FromException(exception);
            }
        }

        static Task<T> RunHere<T>(Func<Task<T>> function) {
            try {
                return function();
            }
            catch(Exception exception) {
                return Task.FromException<T>(exception);
            }
        }

        public override void Run(Action action) {
            Task.Run(action);
        }

        public override void Sleep(int milliseconds) {
            Thread.Sleep(milliseconds);
        }
    }
}
