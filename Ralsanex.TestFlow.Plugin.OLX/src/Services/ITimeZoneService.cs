/*
 * Supplies time zone information as a string.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface ITimeZoneService
    {
        string GetTimezoneInfo();
    }
}
