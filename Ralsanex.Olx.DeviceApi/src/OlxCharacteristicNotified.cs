/*
 * Carries raw bytes paired with a characteristic id.
 */
using System;

namespace Ralsanex.Olx.DeviceApi
{
    public class OlxCharacteristicNotified
    {
        public byte[] Data { get; set; }
        public Guid CharacteristicId { get; set; }
    }
}
