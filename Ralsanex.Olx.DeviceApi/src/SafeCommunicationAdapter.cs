/*
 * Serializes the base adapter's device reads, writes, notification changes and command calls
 * through one semaphore per instance, so calls on the same adapter run one at a time. It also
 * rethrows some exceptions as CommunicationException. Each override passes its base call to
 * ExecuteAndHandleExceptionAsync, and runs that inside LockAndExecuteAsync, so exceptions are
 * converted before the lock is released. StartNotifyAsync is the one exception: for Fieldblox
 * devices it takes no lock and only converts exceptions.
 */
using Easy.MessageHub;
using Ralsanex.Olx.Core;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Olx.DeviceApi
{
    internal class SafeCommunicationAdapter : CommunicationAdapter
    {
        /// <summary>
        /// An initial and maximum count of 1 makes this an async mutex. It is not reentrant, so a
        /// locked action that awaits another locked method on this same instance would wait on
        /// itself forever.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public SafeCommunicationAdapter(IAdapter adapter, IMessageHub hub) : base(adapter, hub)
        {
        }

        public override async Task<byte[]> GetValueAsync(IOlxSession session, Guid svcId, Guid chrId)
        {
            // Lock outside, exception handling inside: a failure is converted while the slot is
            // still held, and then the finally block releases it.
            return await LockAndExecuteAsync(() =>
                ExecuteAndHandleExceptionAsync(() => base.GetValueAsync(session, svcId, chrId)));
        }

        public override async Task<string> GetValueAsStringAsync(IOlxSession session, Guid svcId, Guid chrId)
        {
            return await LockAndExecuteAsync(() =>
                ExecuteAndHandleExceptionAsync(() => base.GetValueAsStringAsync(session, svcId, chrId)));
        }

        public override async Task<int> GetValueAsIntAsync(IOlxSession session, Guid svcId, Guid chrId)
        {
            return await LockAndExecuteAsync(() =>
                ExecuteAndHandleExceptionAsync(() => base.GetValueAsIntAsync(session, svcId, chrId)));
        }

        public override async Task SetValueAsync(IOlxSession session, Guid svcId, Guid chrId, byte value)
        {
            await LockAndExecuteAsync(() => ExecuteAndHandleExceptionAsync(() => base.SetValueAsync(session, svcId, chrId, value)));
        }

        public override async Task SetValueAsync(IOlxSession session, Guid svcId, Guid chrId, byte[] value)
        {
            await LockAndExecuteAsync(() => ExecuteAndHandleExceptionAsync(() => base.SetValueAsync(session, svcId, chrId, value)));
        }

        public override async Task SetValueAsync(IOlxSession session, Guid svcId, Guid chrId, string value)
        {
            await LockAndExecuteAsync(() => ExecuteAndHandleExceptionAsync(() => base.SetValueAsync(session, svcId, chrId, value))); 
        }

        public override async Task StartNotifyAsync(IOlxSession session, Guid svcId, Guid chrId)
        {
            // Fieldblox start-notify neither waits for the semaphore nor blocks others, so it can
            // overlap a locked operation already in progress. Every other device kind queues like
            // the other methods.
            if (session.OlxDevice.Kind == DeviceKind.Fieldblox)
                await ExecuteAndHandleExceptionAsync(() => base.StartNotifyAsync(session, svcId, chrId));
            else
                await LockAndExecuteAsync(() => ExecuteAndHandleExceptionAsync(() => base.StartNotifyAsync(session, svcId, chrId))); 
        }

        public override async Task StopNotifyAsync(IOlxSession session, Guid svcId, Guid chrId)
        {
            await LockAndExecuteAsync(() => ExecuteAndHandleExceptionAsync(() => base.StopNotifyAsync(session, svcId, chrId))); 
        }

        /// <summary>
        /// The token is passed only to the base call. The semaphore wait takes no token, so
        /// cancelling does not stop a caller that is still queued for the lock.
        /// </summary>
        public override async Task<DeviceCommandResult> GetBytesFromDeviceAsync(IOlxSession session, Guid svc, Guid cmdCharacteristic, Guid lengthCharacteristic, Guid dataCharacteristic, byte command, CancellationToken cancellationToken)
        {
            return await LockAndExecuteAsync(() => ExecuteAndHandleExceptionAsync(() => base.GetBytesFromDeviceAsync(session, svc, cmdCharacteristic, lengthCharacteristic, dataCharacteristic, command, cancellationToken)));
        }

        public override async Task<DeviceCommandResult> GetBytesFromDeviceAsync(IOlxSession session, Guid svc, Guid cmdCharacteristic, Guid lengthCharacteristic, Guid dataCharacteristic, byte[] command, CancellationToken cancellationToken)
        {
            return await LockAndExecuteAsync(() => ExecuteAndHandleExceptionAsync(() => base.GetBytesFromDeviceAsync(session, svc, cmdCharacteristic, lengthCharacteristic, dataCharacteristic, command, cancellationToken)));
        }

        public override async Task SendBytesToDeviceAsync(IOlxSession session, Guid svc, Guid cmdCharacteristic, Guid lengthCharacteristic, Guid dataCharacteristic, byte command, byte[] data, CancellationToken cancellationToken)
        {
            await LockAndExecuteAsync(() => ExecuteAndHandleExceptionAsync(() => base.SendBytesToDeviceAsync(session, svc, cmdCharacteristic, lengthCharacteristic, dataCharacteristic, command, data, cancellationToken)));
        }

        public override async Task CallToDeviceAsync(IOlxSession session, Guid svc, Guid cmdChr, byte command, byte[] paramBytes)
        {
            await LockAndExecuteAsync(() => ExecuteAndHandleExceptionAsync(() => base.CallToDeviceAsync(session, svc, cmdChr, command, paramBytes)));
        }

        // Lockable methods
        private async Task LockAndExecuteAsync(Func<Task> action)
        {
            // The wait sits before the try, so if it throws, Release is not called and the count
            // cannot rise above 1.
            await _semaphore.WaitAsync();
            try
            {
                await action();
            }
            finally
            {
                // Release in finally frees the slot even when the action throws, so one failed
                // call cannot block all later callers.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Same locking as the non-generic overload, but it returns the action's result after the
        /// slot is released.
        /// </summary>
        private async Task<T> LockAndExecuteAsync<T>(Func<Task<T>> action)
        {
            await _semaphore.WaitAsync();
            try
            {
                return await action();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// A CharacteristicReadException becomes a CommunicationException with the same message and
        /// the original as inner exception. An exception whose runtime type is exactly Exception is
        /// wrapped the same way. Any subclass passes through unchanged: for example, new
        /// Exception("x") becomes CommunicationException("x"), while an InvalidOperationException
        /// or OperationCanceledException is rethrown as is.
        /// </summary>
        protected async Task ExecuteAndHandleExceptionAsync(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (CharacteristicReadException cre)
            {
                throw new CommunicationException(cre.Message, cre);
            }
            catch (Exception e)
            {
                // Exception is a stupid base class, handle it here
                if (e.GetType() == typeof(Exception))
                    throw new CommunicationException(e.Message, e);
                // A bare throw rethrows the caught subclass with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Same conversion rules as the non-generic overload, applied to calls that return a value;
        /// the result is returned only if no exception occurs.
        /// </summary>
        protected async Task<T> ExecuteAndHandleExceptionAsync<T>(Func<Task<T>> action)
        {
            try
            {
                return await action();
            }
            catch (CharacteristicReadException cre)
            {
                throw new CommunicationException(cre.Message, cre);
            }
            catch (Exception e)
            {
                // Exception is a stupid base class, handle it here
                if (e.GetType() == typeof(Exception))
                    throw new CommunicationException(e.Message, e);
                throw;
            }
        }
    }
}
