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

        public override Task RunNotOnUiThread(Action action) {
            return Task.Run(action);
        }

        public override Task RunNotOnUiThread(Func<Task> action) {
            return Task.Run(action);
        }

        public override Task<T> RunNotOnUiThread<T>(Func<T> function) {
            return Task.Run(function);
        }

        public override void Run(Action action) {
            Task.Run(action);
        }

        public override void Sleep(int milliseconds) {
            Thread.Sleep(milliseconds);
        }
    }
}
