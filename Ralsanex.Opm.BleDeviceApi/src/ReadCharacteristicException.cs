/*
 * Communication failure on reading a GATT characteristic, carrying that characteristic's ID; the
 * message is left at Exception's default.
 */
using System;

namespace Ralsanex.Opm.BleDeviceApi
{
    internal sealed class ReadCharacteristicException : CommunicationException
    {
        public Guid CharacteristicId { get; }

        public ReadCharacteristicException(Guid chrId)
        {
            CharacteristicId = chrId;
        }
    }
}
