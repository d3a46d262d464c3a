namespace Ralsanex.Olx.DeviceApi
{
    /// <summary>
    /// Base type for the scan start and stop events.
    /// </summary>
    public class OlxScanEvent
    {
        public OlxScanEvent()
        {
        }
    }
}
