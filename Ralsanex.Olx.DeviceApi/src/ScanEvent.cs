/*
 * Empty base class with no members; ScanStarted and ScanStopped derive from it.
 */
namespace Ralsanex.Olx.DeviceApi
{
    public class ScanEvent
    {
    }
}
