/*
 * Exposes device connection state and an asynchronous disconnect.
 */
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.Opm.Services.Contracts
{
    public interface IDeviceService
    {
        Task DisconnectAsync();
        bool IsDeviceConnected { get; set; }
    }
}
