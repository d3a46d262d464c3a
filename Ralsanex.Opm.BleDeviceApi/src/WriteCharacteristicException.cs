/*
 * Communication failure on writing a GATT characteristic, carrying that characteristic's ID; the
 * message is left at Exception's default.
 */
using System;

namespace Ralsanex.Opm.BleDeviceApi
{
    internal sealed class WriteCharacteristicException : CommunicationException
    {
        public Guid CharacteristicId { get; }

        public WriteCharacteristicException(Guid chrId)
        {
            CharacteristicId = chrId;
        }
    }
}
