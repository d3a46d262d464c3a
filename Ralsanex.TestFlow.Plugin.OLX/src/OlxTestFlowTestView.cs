/*
 * Connects the plugin's on-job average mode view to the host's test view contract. The constructor
 * takes the view and shared services from Factory. Enter stores the test handle in the shared
 * ApplicationStates, switches to on-job mode, points the result and distance-unit services at the
 * current test, then loads the singleton view models behind the view. The lifecycle notifications
 * and Dispose do nothing.
 */
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views;
using Ralsanex.TestFlowMobile.SDK;
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.OLX
{
    public class OlxTestFlowTestView : ITestFlowTestView
    {
        private readonly ApplicationStates appStates;
        private readonly ITestFlowResultService testFlowResultService;
        private readonly IDistanceUnitService distanceUnitService;

        internal bool IsDisposed { get; private set; }

        public object MainView { get; private set; }

        public OlxTestFlowTestView(Factory factory)
        {
            MainView = factory.Get<OnJobAverageModeView>();
            testFlowResultService = factory.Get<ITestFlowResultService>();
            appStates = factory.Get<ApplicationStates>();
            distanceUnitService = factory.Get<IDistanceUnitService>();
        }

        public void Dispose()
        {
        }

        public Task Enter(ITestFlowTestHandle handle, ITestInfo testInfo)
        {
            appStates.TestFlowHandle = handle;
            appStates.AppMode = ApplicationStates.ApplicationMode.Onjob;
            
            testFlowResultService.SetCurrentTest(handle, testInfo);
            distanceUnitService.SetCurrentUnitFromTfm(handle);

            // Goes through the static IocInstance, not the constructor's Factory, so it reaches
            // whichever container was created last.
            var viewModel = Factory.IocInstance.Get<OnJobAverageModePageViewModel>();
            var syncViewModel = Factory.IocInstance.Get<SyncOnJobViewModel>();
            viewModel.Load();
            syncViewModel.UpdateContextMenu();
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
