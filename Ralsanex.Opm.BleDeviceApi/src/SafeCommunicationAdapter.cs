/*
 * Wraps three CommunicationAdapter operations so that only one runs at a time per adapter instance
 * and failures surface as CommunicationException. Each override takes the semaphore and then runs
 * the base call inside the exception mapper. The lock is therefore held for the whole call, and it
 * is released in finally even when the mapped exception propagates.
 */
using Easy.MessageHub;
using Ralsanex.Opm.Core;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Opm.BleDeviceApi
{
    internal class SafeCommunicationAdapter : CommunicationAdapter
    {
        /// <summary>
        /// An initial and maximum count of one makes this an awaitable mutex, so a call waiting
        /// here does not block a thread.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public SafeCommunicationAdapter(IAdapter adapter, IMessageHub hub)
            : base(adapter, hub)
        { }

        /// <summary>
        /// Uses the generic lock and mapper so that the string result passes through both.
        /// </summary>
        public override async Task<string> GetValueAsStringAsync(IOpmSession session, Guid svcId, Guid chrId)
            => await LockAndExecuteAsync(() => ExecuteAndHandleExceptionAsync(async () => await base.GetValueAsStringAsync(session, svcId, chrId)));

        public override async Task StartNotifyAsync(IOpmSession session, Guid svcId, Guid chrId)
            => await LockAndExecuteAsync(() => ExecuteAndHandleExceptionAsync(async () => await base.StartNotifyAsync(session, svcId, chrId)));

        public override async Task StopNotifyAsync(IOpmSession session, Guid svcId, ICharacteristic characteristic)
            => await LockAndExecuteAsync(() => ExecuteAndHandleExceptionAsync(async () => await base.StopNotifyAsync(session, svcId, characteristic)));

        private async Task LockAndExecuteAsync(Func<Task> action)
        {
            await semaphore.WaitAsync();

            try
            {
                await action();
            }
            finally
            {
                semaphore.Release();
            }
        }

        private async Task<T> LockAndExecuteAsync<T>(Func<Task<T>> action)
        {
            await semaphore.WaitAsync();

            try
            {
                return await action();
            }
            finally
            {
                semaphore.Release();
            }
        }

        protected async Task ExecuteAndHandleExceptionAsync(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (CharacteristicReadException ex)
            {
                // A failed characteristic read becomes a CommunicationException with the same
                // message and the original as its inner exception.
                throw new CommunicationException(ex.Message, ex);
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception ex)
            {
                // The exact type check wraps only plain Exception instances; subclasses such as
                // OperationCanceledException are rethrown unchanged by the bare throw, which keeps
                // their stack trace.
                if (ex.GetType() == typeof(Exception))
                {
                    throw new CommunicationException(ex.Message, ex);
                }

                throw;
            }
#pragma warning restore CA1031 // Do not catch general exception types
        }

        /// <summary>
        /// Applies the same mapping as the non-generic overload, but returns the action's result
        /// when it succeeds.
        /// </summary>
        protected async Task<T> ExecuteAndHandleExceptionAsync<T>(Func<Task<T>> action)
        {
            try
            {
                return await action();
            }
            catch (CharacteristicReadException ex)
            {
                throw new CommunicationException(ex.Message, ex);
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception ex)
            {
                if (ex.GetType() == typeof(Exception))
                {
                    throw new CommunicationException(ex.Message, ex);
                }

                throw;
            }
#pragma warning restore CA1031 // Do not catch general exception types
        }
    }
}
