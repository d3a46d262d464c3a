/*
 * Serves as the on-job test view. It resolves its main view and services from the factory at
 * construction, and on Enter it records the host's test handle and context before loading the
 * on-job view models. Its lifecycle notifications and Dispose do nothing.
 */
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.Views;
using System.Threading.Tasks;
using ViewModelOnJobAverageModePageViewModel = Ralsanex.TestFlow.Plugin.OLX.ViewModels.OnJobAverageModePageViewModel;
using ViewModelSyncOnJobViewModel = Ralsanex.TestFlow.Plugin.OLX.ViewModels.SyncOnJobViewModel;

namespace Ralsanex.TestFlow.Plugin.OLX
{
    public class OlxTestFlowTestView : ITestFlowTestView
    {
        #region fields

        private readonly ApplicationStates appStates;
        private readonly ITestFlowResultService testFlowResultService;
        private readonly IDistanceUnitService distanceUnitService;

        #endregion

        #region properties

        internal bool IsDisposed { get; private set; }
        public object MainView { get; private set; }

        #endregion

        #region ctor

        public OlxTestFlowTestView(Factory factory)
        {
            // The main view is resolved once, at construction, and stays the same for the life of
            // the object.
            MainView = factory.Get<OnJobAverageModeView>();
            testFlowResultService = factory.Get<ITestFlowResultService>();
            appStates = factory.Get<ApplicationStates>();
            distanceUnitService = factory.Get<IDistanceUnitService>();
        }

        #endregion

        #region ITestFlowTestView

        public void Dispose()
        {
        }

        public Task Enter(ITestFlowTestHandle handle, ITestInfo testInfo)
        {
            // The handle and the on-job mode are stored on the shared state first. Then the result
            // service is given the current test and the distance unit is taken from the host,
            // before any view model reloads.
            appStates.TestFlowHandle = handle;
            appStates.AppMode = ApplicationStates.ApplicationMode.Onjob;
            testFlowResultService.SetCurrentTest(handle, testInfo);
            distanceUnitService.SetCurrentUnitFromTfm(handle);

            // These view models come from the static container reference rather than from the
            // factory passed to the constructor.
            ViewModelOnJobAverageModePageViewModel boundOnJobAverageModePageViewModel = Factory.IocInstance.Get<ViewModelOnJobAverageModePageViewModel>();
            ViewModelSyncOnJobViewModel boundSyncOnJobViewModel = Factory.IocInstance.Get<ViewModelSyncOnJobViewModel>();
            boundOnJobAverageModePageViewModel.Load();
            boundSyncOnJobViewModel.UpdateContextMenu();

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

        #endregion
    }
}
