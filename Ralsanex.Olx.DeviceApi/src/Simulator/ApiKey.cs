/*
 * Holds the simulator API key header name and the key value that is sent.
 */
namespace Ralsanex.Olx.DeviceApi.Simulator
{
    internal sealed class ApiKey
    {
        internal const string Header = "X-API-KEY";
        internal const string Sha256 = "YOUR_SIMULATOR_API_KEY";
    }
}
