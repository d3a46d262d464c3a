namespace Ralsanex.Olx.DeviceApi
{
    /// <summary>
    /// Published only after session initialization finishes without error.
    /// </summary>
    public class OlxDeviceSessionOpened : OlxDeviceEvent
    {
        public OlxDeviceSessionOpened()
        {
        }
    }
}
