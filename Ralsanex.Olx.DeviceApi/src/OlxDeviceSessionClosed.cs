namespace Ralsanex.Olx.DeviceApi
{
    /// <summary>
    /// Published by the session manager after a session closes.
    /// </summary>
    public class OlxDeviceSessionClosed : OlxDeviceEvent
    {
        public OlxDeviceSessionClosed()
        {
        }
    }
}
