/*
 * Exposes a read-only flag telling whether location is enabled.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface ILocationService
    {
        bool IsLocationEnabled { get; }
    }
}
