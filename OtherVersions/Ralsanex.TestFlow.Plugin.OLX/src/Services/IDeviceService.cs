/*
 * Exposes a settable device connection flag and an asynchronous disconnect.
 */
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface IDeviceService
    {
        bool IsDeviceConnected { get; set; }

        Task DisconnectAsync();
    }
}
