/*
 * Base exception for communication failures; the read and write characteristic exceptions derive
 * from it, so catching it covers both.
 */
using System;

namespace Ralsanex.Olx.DeviceApi
{
    public class CommunicationException : Exception
    {
        public CommunicationException()
        {
        }

        public CommunicationException(string message) : base(message)
        {
        }

        public CommunicationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
