/*
 * Exception type with only the standard message and inner-exception constructors of Exception.
 */
using System;

namespace Ralsanex.Olx.DeviceApi
{
    public class BluetoothDisabledException : Exception
    {
        public BluetoothDisabledException()
        {
        }

        public BluetoothDisabledException(string message) : base(message)
        {
        }

        public BluetoothDisabledException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
