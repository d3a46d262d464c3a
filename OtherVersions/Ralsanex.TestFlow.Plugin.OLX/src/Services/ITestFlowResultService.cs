/*
 * Tracks the current test, set from a TestFlow test handle and test info, with an asynchronous
 * sync start, a stop and an in-progress flag.
 */
using System.Threading.Tasks;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface ITestFlowResultService
    {
        void SetCurrentTest(ITestFlowTestHandle testFlowTestHandle, ITestInfo testInfo);

        Task StartSyncAsync();

        void Stop();

        bool SyncInProgress { get; }

        CurrentTest CurrentTest { get; }
    }
}
