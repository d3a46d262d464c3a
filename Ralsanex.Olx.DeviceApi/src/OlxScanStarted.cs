namespace Ralsanex.Olx.DeviceApi
{
    /// <summary>
    /// Published when scanning for devices starts.
    /// </summary>
    public class OlxScanStarted : OlxScanEvent
    {
        public OlxScanStarted()
        {
        }
    }
}
