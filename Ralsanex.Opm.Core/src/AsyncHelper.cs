using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// A helper for dealing with asynchronous code
    /// </summary>
    public static class AsyncHelper
    {
        /// <summary>
        /// The default thread-pool scheduler runs the function away from the caller's
        /// synchronization context. Blocking on it then does not wait on continuations that must
        /// return to the caller's thread.
        /// </summary>
        private static readonly TaskFactory taskFactory = new
            TaskFactory(CancellationToken.None,
                TaskCreationOptions.None,
                TaskContinuationOptions.None,
                TaskScheduler.Default);

        /// <summary>
        /// Runs a task synchronously
        /// </summary>
        /// <typeparam name="TResult">The result type</typeparam>
        /// <param name="func">The function to run</param>
        /// <returns>The result of the function</returns>
        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            // StartNew yields a task whose result is the function's task. Unwrap makes the wait
            // cover that inner task, and GetResult rethrows the original exception rather than an
            // AggregateException.
            return taskFactory
                .StartNew(func)
                .Unwrap<TResult>()
                .GetAwaiter()
                .GetResult();
        }

        /// <summary>
        /// Runs a task synchronously.
        /// </summary>
        /// <typeparam name="TResult">The result type.</typeparam>
        /// <param name="func">The function to run.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The result of the function.</returns>
        public static TResult RunSync<TResult>(Func<Task<TResult>> func, CancellationToken cancellationToken)
        {
            // The token only keeps the function from starting if it is already cancelled. It is
            // not passed into the function, so running work is not interrupted.
            return taskFactory
                .StartNew(func, cancellationToken)
                .Unwrap<TResult>()
                .GetAwaiter()
                .GetResult();
        }

        /// <summary>
        /// Blocks the calling thread until the returned task completes.
        /// </summary>
        public static void RunSync(Func<Task> func)
        {
            taskFactory
                .StartNew(func)
                .Unwrap()
                .GetAwaiter()
                .GetResult();
        }

        /// <summary>
        /// Runs a task synchronously.
        /// </summary>
        /// <param name="func">The function to run.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public static void RunSync(Func<Task> func, CancellationToken cancellationToken)
        {
            taskFactory
                .StartNew(func, cancellationToken)
                .Unwrap()
                .GetAwaiter()
                .GetResult();
        }
    }
}
