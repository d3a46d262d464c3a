/*
 * Blocks the caller until an async delegate finishes by starting it on the thread pool through a
 * shared factory on the default scheduler, so its awaits find no caller synchronization context to
 * return to; GetResult rethrows the delegate's own exception, not an AggregateException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Olx.Core
{
    public static class AsyncHelper
    {
        private static readonly TaskFactory taskFactory = new TaskFactory(CancellationToken.None,
            TaskCreationOptions.None,
            TaskContinuationOptions.None,
            TaskScheduler.Default);

        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            return taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }

        /// <summary>
        /// The token only keeps the delegate from starting and is not passed into it; if it is
        /// cancelled before the start, GetResult throws a cancellation exception.
        /// </summary>
        public static TResult RunSync<TResult>(Func<Task<TResult>> func, CancellationToken cancellationToken)
        {
            return taskFactory.StartNew(func, cancellationToken).Unwrap().GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> func)
        {
            taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> func, CancellationToken cancellationToken)
        {
            taskFactory.StartNew(func, cancellationToken).Unwrap().GetAwaiter().GetResult();
        }
    }
}
