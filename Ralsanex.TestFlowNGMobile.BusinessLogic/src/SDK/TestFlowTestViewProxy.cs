/*
 * Forwards Enter to the current test view; if there is no view, or the call throws, it returns an
 * already completed task.
 */
using Ralsanex.TestFlowMobile.SDK;
using System.Threading.Tasks;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic.SDK
{
    public class TestFlowTestViewProxy : TestFlowViewProxy<ITestFlowTestView>, ITestFlowTestView
    {
        #region Methods

        public Task Enter(ITestFlowTestHandle handle, ITestInfo testInfo)
        {
            return FunctionOnView(v => v.Enter(handle, testInfo), Task.CompletedTask);
        }

        #endregion
    }
}
