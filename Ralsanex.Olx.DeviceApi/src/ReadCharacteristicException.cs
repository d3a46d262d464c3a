/*
 * Communication exception that records the characteristic id of a failed read; it has no message
 * of its own.
 */
using System;

namespace Ralsanex.Olx.DeviceApi
{
    internal class ReadCharacteristicException : CommunicationException
    {
        public Guid CharacteristicId { get; }

        public ReadCharacteristicException(Guid chrId)
        {
            CharacteristicId = chrId;
        }
    }
}
