/*
 * Exception type for a disabled-Bluetooth condition; it adds no state of its own and only forwards
 * the three standard Exception constructor forms.
 */
using System;

namespace Ralsanex.Opm.BleDeviceApi
{
    public class BluetoothDisabledException : Exception
    {
        public BluetoothDisabledException()
        {
        }

        public BluetoothDisabledException(string message)
            : base(message)
        {
        }

        public BluetoothDisabledException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
