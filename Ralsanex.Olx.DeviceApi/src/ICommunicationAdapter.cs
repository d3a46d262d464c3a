/*
 * Declares characteristic access scoped to a session. Single reads and writes address one
 * characteristic by service and characteristic Guid, with variants for raw bytes, string and int,
 * and notifications are started and stopped the same way. Transfer calls take a command, a length
 * and a data characteristic together. The command is given as one byte or a byte array, and
 * progress reporting and cancellation are optional.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Device;

namespace Ralsanex.Olx.DeviceApi
{
    internal interface ICommunicationAdapter
    {
        Task<byte[]> GetValueAsync(IOlxSession session, Guid svcId, Guid characId);
        Task<string> GetValueAsStringAsync(IOlxSession session, Guid svcId, Guid characId);
        Task<int> GetValueAsIntAsync(IOlxSession session, Guid svcId, Guid characId);
        Task SetValueAsync(IOlxSession session, Guid svcId, Guid characId, byte value);
        Task SetValueAsync(IOlxSession session, Guid svcId, Guid characId, byte[] value);
        Task SetValueAsync(IOlxSession session, Guid svcId, Guid characId, string value);
        Task StartNotifyAsync(IOlxSession session, Guid svcId, Guid characId);
        Task StopNotifyAsync(IOlxSession session, Guid svcId, Guid characId);
        /// <summary>
        /// Overloads differ only in whether the command is one byte or several and whether progress
        /// is reported; each returns a DeviceCommandResult.
        /// </summary>
        Task<DeviceCommandResult> GetBytesFromDeviceAsync(IOlxSession session, Guid svc, Guid cmdCharacId, Guid lengthCharacId, Guid dataCharacId, byte command, CancellationToken cancellationToken);
        Task<DeviceCommandResult> GetBytesFromDeviceAsync(IOlxSession session, Guid svc, Guid cmdCharacId, Guid lengthCharacId, Guid dataCharacId, byte command, IProgress<DeviceCommandProgress> progress, CancellationToken cancellationToken);
        Task<DeviceCommandResult> GetBytesFromDeviceAsync(IOlxSession session, Guid svc, Guid cmdCharacId, Guid lengthCharacId, Guid dataCharacId, byte[] command, CancellationToken cancellationToken);
        Task<DeviceCommandResult> GetBytesFromDeviceAsync(IOlxSession session, Guid svc, Guid cmdCharacId, Guid lengthCharacId, Guid dataCharacId, byte[] command, IProgress<DeviceCommandProgress> progress, CancellationToken cancellationToken);
        Task SendBytesToDeviceAsync(IOlxSession session, Guid svc, Guid cmdCharacId, Guid lengthCharacId, Guid dataCharacId, byte command, byte[] data, CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the shorter overload, this one also takes a schema version byte and a progress
        /// reporter.
        /// </summary>
        Task SendBytesToDeviceAsync(IOlxSession session, Guid svc, Guid cmdCharacId, Guid lengthCharacId, Guid dataCharacId, byte command, byte[] data, byte schemaVersion, IProgress<DeviceCommandProgress> progress, CancellationToken cancellationToken);
        /// <summary>
        /// Takes only the command characteristic, with no length or data characteristic, and
        /// returns no result.
        /// </summary>
        Task CallToDeviceAsync(IOlxSession session, Guid svc, Guid cmdCharacId, byte command, byte[] paramBytes);
        /// <summary>
        /// Takes an input stream with its version byte and an output stream, and gives each its own
        /// progress reporter.
        /// </summary>
        Task<DeviceCommandResult> InvokeCommandAsync(IOlxSession session, Guid svc, Guid cmdCharacId, Guid lengthCharacId, Guid dataCharacId, byte command, Stream inputData, byte inputDataVersion, Stream outputData, IProgress<DeviceCommandProgress> uploadProgress, IProgress<DeviceCommandProgress> downloadProgress, CancellationToken cancellationToken);
    }
}
