namespace Ralsanex.Olx.DeviceApi
{
    /// <summary>
    /// Published when a device connection attempt begins.
    /// </summary>
    public class OlxDeviceConnectionStarted : OlxDeviceEvent
    {
        public OlxDeviceConnectionStarted()
        {
        }
    }
}
