/*
 * Pairs a raw byte array payload with the Guid of a characteristic, without deriving from any
 * event base.
 */
using System;

namespace Ralsanex.Olx.DeviceApi
{
    public class CharacteristicNotified
    {
        public byte[] Data { get; set; }

        public Guid CharacteristicId { get; set; }
    }
}
