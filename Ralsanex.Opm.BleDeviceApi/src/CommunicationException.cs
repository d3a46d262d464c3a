/*
 * Internal base exception for communication failures; the read and write characteristic exceptions
 * derive from it, and it only forwards Exception's constructors.
 */
using System;

namespace Ralsanex.Opm.BleDeviceApi
{
    internal class CommunicationException : Exception
    {
        public CommunicationException()
        {
        }

        public CommunicationException(string message)
            : base(message)
        {
        }

        public CommunicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
