/*
 * Gives the device's locale as a string, through one method.
 */
namespace FipMobile.Utilities
{
    public interface IDeviceInfo
    {
        string Locale();
    }
}
