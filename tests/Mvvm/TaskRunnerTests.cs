/*
 * Checks the TaskRunner from TaskRunnerThreadPool.Create over a UI thread made here, which is a
 * background thread draining a queue of actions. Work asked for on the UI thread runs on that
 * thread, and runs inline when the caller is already there. Work asked for off the UI thread runs
 * on another thread and returns its result. The collection definition disables parallelization for
 * every class marked "Mvvm process-wide".
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Ralsanex.Mvvm;
using Xunit;

namespace TestFlowMobile.Tests.Mvvm
{
    /// <summary>
    /// Tests that replace process-wide state (TaskRunner.Current, PermissionsHandler.Current, the
    /// log's writer) run alone, after the others.
    /// </summary>
    [CollectionDefinition("Mvvm process-wide", DisableParallelization = true)]
    public class ProcessWideCollection { }

    /// <summary>
    /// The task runner the platform initializer creates, over a UI thread with its own queue.
    /// </summary>
    [Collection("Mvvm process-wide")]
    public class TaskRunnerTests
    {
        private sealed class UiThread : IUiThreadSynchronizer
        {
            private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
            public readonly Thread Thread;

            public UiThread()
            {
                // The thread runs queued actions one at a time in order; as a background thread it
                // does not keep the process alive.
                Thread = new Thread(() => { foreach (var action in _queue.GetConsumingEnumerable()) action(); }) { IsBackground = true };
                Thread.Start();
            }

            public void RunOnUiThread(Action action) => _queue.Add(action);

            /// <summary>
            /// Blocks the caller until the action has run on the UI thread, so it must not be
            /// called from the UI thread itself or it would wait forever.
            /// </summary>
            public void RunOnUiThreadAndSynchronize(Action action)
            {
                using (var done = new ManualResetEventSlim())
                {
                    RunOnUiThread(() => { action(); done.Set(); });
                    done.Wait();
                }
            }

            public bool IsOnUiThread() => Thread.CurrentThread == Thread;
        }

        /// <summary>
        /// These are static so every test shares one UI thread and one runner.
        /// </summary>
        private static readonly UiThread _ui = new UiThread();
        private static readonly TaskRunner _runner = TaskRunnerThreadPool.Create(_ui);

        [Fact]
        public async Task UiWorkRunsOnTheUiThread()
        {
            var ranOn = new TaskCompletionSource<Thread>();
            _runner.RunOnUiThread(() => ranOn.SetResult(Thread.CurrentThread));

            Assert.Same(_ui.Thread, await ranOn.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void OtherWorkLeavesTheUiThreadAndGivesItsResult()
        {
            Thread worker = null;
            _ui.RunOnUiThreadAndSynchronize(() =>
                worker = _runner.RunNotOnUiThread(() => Thread.CurrentThread).Result);

            Assert.NotNull(worker);
            Assert.NotSame(_ui.Thread, worker);
        }

        [Fact]
        public void UiWorkAskedOnTheUiThreadRunsAtOnce()
        {
            bool ranInline = false;
            _ui.RunOnUiThreadAndSynchronize(() =>
            {
                bool ran = false;
                // The flag is read right after the call, so true means the action ran at once on
                // the current UI thread instead of being queued behind it.
                _runner.RunOnUiThread(() => ran = true);
                ranInline = ran;
            });

            Assert.True(ranInline);
        }
    }
}
