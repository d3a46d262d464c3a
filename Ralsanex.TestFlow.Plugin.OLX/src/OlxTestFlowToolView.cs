/*
 * Hosts the plugin as an off-job tool whose main view is its own navigation page. The public
 * constructor creates an OlxNavigationPage and gives it both to the base OlxTestFlowView and to
 * the INavigator singleton, so navigation started elsewhere lands on this page. Enter stores the
 * host handle, switches the shared ApplicationStates to off-job mode with Home as the root, syncs
 * distance units, and opens the detector modal when no detector is connected.
 */
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlowMobile.SDK;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX
{
    public class OlxTestFlowToolView : OlxTestFlowView, ITestFlowToolView
    {
        private INavigator navigator;
        private Factory factory;

        private readonly IDistanceUnitService distanceUnitService;

        public bool UsePageAsMainView => true;

        public object MenuIcon { get; private set; }

        internal bool IsDisposed { get; private set; }
        public OlxTestFlowToolView(Factory factory) : this(new OlxNavigationPage(factory), factory)
        {
        }

        internal OlxTestFlowToolView(OlxNavigationPage navigationPage, Factory factory) : base(navigationPage, factory)
        {
            this.factory = factory;
            navigator = factory.Get<INavigator>();
            // INavigator is a singleton, so constructing another tool view redirects navigation to
            // the newer page.
            navigator.SetNavigationPage(navigationPage);
            distanceUnitService = factory.Get<IDistanceUnitService>();
            MenuIcon = new Image()
            {
                Source = "IcConnectOX1.png"
            };

        }

        /// <summary>
        /// Base cleanup runs first, then the icon is released and the view is marked disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            MenuIcon = null;
            IsDisposed = true;
        }

        public Task Enter(ITestFlowToolHandle handle)
        {
            // The chained assignment gives ApplicationStates and the base view the same handle.
            this.AppStates.TestFlowHandle = this.TestFlowHandle = handle;
            AppStates.AppMode = ApplicationStates.ApplicationMode.Offjob;
            AppStates.SetRootPage(ApplicationStates.Page.Home, false);
            distanceUnitService.SetCurrentUnitFromTfm(handle);

            var detectorViewModel = factory.Get<DetectorViewModel>();
            // The modal is pushed only when both values are false. If IsConnected or
            // IsNotConnectedViewVisible is true, nothing is pushed, which avoids stacking a second
            // detector screen.
            if (!detectorViewModel.IsConnected && !detectorViewModel.IsNotConnectedViewVisible)
            {
                AppStates.PushModalState(ApplicationStates.ModalPage.DetectorView);
            }

            return Task.CompletedTask;
        }

    }
}
