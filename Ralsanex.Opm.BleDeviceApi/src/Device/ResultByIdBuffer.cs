/*
 * Holds one block of result bytes for an id, with its block index and
 * NumberOfBytesTransmittedByPx1 count.
 */
namespace Ralsanex.Opm.BleDeviceApi.Device
{
    public class ResultByIdBuffer
    {
        #region Public properties
        public string Id { get; set; }
        public int BlockIndex { get; set; }
        public byte[] ResultIdBuffer { get; set; }
        public int NumberOfBytesTransmittedByPx1 { get; set; }
        #endregion
    }
}
