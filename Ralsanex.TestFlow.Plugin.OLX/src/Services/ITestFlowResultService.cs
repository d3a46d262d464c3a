/*
 * Tracks the current TestFlow test, set from a test handle and test info. It starts an
 * asynchronous sync or stops work, and exposes whether a sync is running.
 */
using System.Threading.Tasks;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface ITestFlowResultService
    {
        bool SyncInProgress { get; }

        CurrentTest CurrentTest { get; }

        void SetCurrentTest(ITestFlowTestHandle testFlowTestHandle, ITestInfo testInfo);

        Task StartSyncAsync();

        void Stop();
    }
}
