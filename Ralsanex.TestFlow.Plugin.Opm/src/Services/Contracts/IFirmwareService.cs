/*
 * Contract exposing only cancellation of a running firmware update.
 */
using Ralsanex.Opm.Core.Model;

namespace Ralsanex.TestFlow.Plugin.Opm.Services.Contracts
{
    public interface IFirmwareService
    {
        void CancelFirmwareUpdate();
    }
}
