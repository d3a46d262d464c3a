/*
 * Public communication exception that records the characteristic id of a failed write; it has no
 * message of its own.
 */
using System;

namespace Ralsanex.Olx.DeviceApi
{
    public class WriteCharacteristicException : CommunicationException
    {
        public Guid CharacteristicId { get; }

        public WriteCharacteristicException(Guid chrId)
        {
            CharacteristicId = chrId;
        }
    }
}
