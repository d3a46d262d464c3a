namespace Ralsanex.Olx.DeviceApi
{
    /// <summary>
    /// Connected tells whether the connection attempt succeeded.
    /// </summary>
    public class OlxDeviceConnectionCompleted : OlxDeviceEvent
    {
        public bool Connected { get; set; }
    }
}
