/*
 * Puts the plugin into on-job mode for a given test. Enter stores the test handle in the shared
 * application state and marks the mode as Onjob. It registers the handle and test info with the
 * result service, then asks the on-job result view model to refresh. The main view and that view
 * model come from the static IoC container, while the state and result service come from the
 * factory passed in. Disposal and the view notifications do nothing.
 */
using System.Threading.Tasks;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Ralsanex.TestFlow.Plugin.Opm.Views;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.Opm.TestFlow
{

    internal sealed class OpmTestFlowTestView : ITestFlowTestView
    {
        private readonly ApplicationStates appStates;
        private readonly ITestFlowResultService testFlowResultService;

        internal bool IsDisposed => false;

        public object MainView { get; }

        public OpmTestFlowTestView(Factory factory)
        {
            appStates = factory.Get<ApplicationStates>();
            testFlowResultService = factory.Get<ITestFlowResultService>();
            // MainView is fixed when the object is built and does not change between calls to
            // Enter.
            MainView = Factory.IocInstance.Get<OnJobResultView>();
        }

        public void Dispose()
        {
        }


        public Task Enter(ITestFlowTestHandle handle, ITestInfo testInfo)
        {
            appStates.TestFlowHandle = handle;
            appStates.AppMode = ApplicationStates.ApplicationMode.Onjob;

            // The current test is registered before the view model refreshes, so UpdateValues can
            // read the new test.
            testFlowResultService.SetCurrentTest(handle, testInfo);

            var todayViewModel = Factory.IocInstance.Get<OnJobResultViewModel>();
            todayViewModel.UpdateValues();

            return Task.CompletedTask;
        }

        public void NotifyLifeCycleEvent(string eventName)
        {
        }

        public void NotifyViewHiding()
        {
        }

        public void NotifyViewShowing()
        {
        }

    }

}
