/*
 * Immutable result of a device command: a version byte, a payload and an error code that defaults
 * to success.
 */
using Ralsanex.Olx.Core;

namespace Ralsanex.Olx.DeviceApi
{
    public class DeviceCommandResult
    {
        public DeviceCommandResult(byte version, byte[] data, DataErrorCode errorCode = DataErrorCode.Success)
        {
            Version = version;
            // A null payload becomes an empty array, so Data is never null.
            Data = data ?? new byte[0];
            ErrorCode = errorCode;
        }

        public byte Version { get; }

        public byte[] Data { get; }

        public DataErrorCode ErrorCode { get; }
    }
}
