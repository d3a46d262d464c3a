/*
 * Sets the current test-flow test from a handle and test info, and creates, saves and reads back
 * the OPM measurement.
 */
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.Opm.Services.Contracts
{
    public interface ITestFlowResultService
    {
        void SetCurrentTest(ITestFlowTestHandle testFlowTestHandle, ITestInfo testInfo);
        CurrentTest CurrentTest { get; }
        void CreateAndSaveOpmMeasurement();
        void ReadFromFile();
    }
}
