/*
 * Returns time zone information as a string.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Services.Contracts
{
    public interface ITimeZoneService
    {
        string GetTimezoneInfo();
    }
}
