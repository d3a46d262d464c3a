/*
 * Lets callers disconnect the device and read or set its connection flag.
 */
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface IDeviceService
    {
        Task DisconnectAsync();

        bool IsDeviceConnected{ get; set; }
    }
}
