namespace Ralsanex.Olx.DeviceApi
{
    /// <summary>
    /// Published when scanning for devices stops.
    /// </summary>
    public class OlxScanStopped : OlxScanEvent
    {
        public OlxScanStopped()
        {
        }
    }
}
