// Stand-in for Plugin.BLE's command queue (Plugin.BLE.Abstractions.Utils): runs the BLE operations given to it one
// at a time in the order they came, with a timeout per operation; CancelPending cancels those still waiting.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.BLE.Abstractions.Utils
{
    public interface IBleCommand
    {
        Task ExecuteAsync();
        void Cancel();
    }

    public class BleCommandQueue
    {
        readonly object sync = new object();
        bool running;

        public Queue<IBleCommand> CommandQueue { get; set; } = new Queue<IBleCommand>();

        /// <summary>Queues <paramref name="bleCommand"/>; its task fails with a TimeoutException when it runs longer than <paramref name="timeout"/> ms.</summary>
        public Task<T> EnqueueAsync<T>(Func<Task<T>> bleCommand, int timeout = 10000)
        {
            var command = new BleCommand<T>(bleCommand, timeout);
            lock (sync)
            {
                CommandQueue.Enqueue(command);
                if (running)
                    return command.Task;
                running = true;
            }
            _ = RunAsync();
            return command.Task;
        }

        public void CancelPending()
        {
            lock (sync)
            {
                while (CommandQueue.Count > 0)
                    CommandQueue.Dequeue().Cancel();
            }
        }

        async Task RunAsync()
        {
            while (true)
            {
                IBleCommand next;
                lock (sync)
                {
                    if (CommandQueue.Count == 0)
                    {
                        running = false;
                        return;
                    }
                    next = CommandQueue.Dequeue();
                }
                await next.ExecuteAsync();
            }
        }

        class BleCommand<T> : IBleCommand
        {
            readonly Func<Task<T>> action;
            readonly int timeout;
            readonly TaskCompletionSource<T> tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

            public BleCommand(Func<Task<T>> action, int timeout)
            {
                this.action = action;
                this.timeout = timeout;
            }

            public Task<T> Task => tcs.Task;

            public async Task ExecuteAsync()
            {
                try
                {
                    var work = action();
                    if (timeout > 0 && await System.Threading.Tasks.Task.WhenAny(work, System.Threading.Tasks.Task.Delay(timeout)) != work)
                    {
                        tcs.TrySetException(new TimeoutException($"BLE operation timed out after {timeout} ms."));
                        return;
                    }
                    tcs.TrySetResult(await work);
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }
            }

            public void Cancel()
            {
                tcs.TrySetCanceled();
            }
        }
    }
}
