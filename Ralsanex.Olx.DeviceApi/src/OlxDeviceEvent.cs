namespace Ralsanex.Olx.DeviceApi
{
    /// <summary>
    /// Base type for device connection and session events.
    /// </summary>
    public class OlxDeviceEvent
    {
        public OlxDeviceEvent()
        {
        }
    }
}
