/*
 * Serves as the off-job tool view. A navigation page owned by this view is handed to the
 * navigator, and Enter switches the shared state to off-job mode on the Home page, opening the
 * detector view modally when no detector is connected.
 */
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.OLX
{
    public class OlxTestFlowToolView : OlxTestFlowView, ITestFlowToolView
    {
        #region fields

        private INavigator navigator;
        private Factory factory;
        private readonly IDistanceUnitService distanceUnitService;

        #endregion

        #region properties

        public bool UsePageAsMainView => true;
        public object MenuIcon { get; private set; }
        internal bool IsDisposed { get; private set; }

        #endregion

        /// <summary>
        /// The public constructor creates its own navigation page, while the internal constructor
        /// accepts a page supplied by the caller.
        /// </summary>
        public OlxTestFlowToolView(Factory factory) : this(new OlxNavigationPage(factory), factory)
        {
        }

        internal OlxTestFlowToolView(OlxNavigationPage navigationPage, Factory factory) : base(navigationPage, factory)
        {
            this.factory = factory;
            navigator = factory.Get<INavigator>();
            // The navigator is pointed at the same page this view was built around.
            navigator.SetNavigationPage(navigationPage);
            distanceUnitService = factory.Get<IDistanceUnitService>();
            MenuIcon = new Image { Source = "IcConnectOX1.png" };
        }

        /// <summary>
        /// IsDisposed is set after the base cleanup, and it is what makes OLXTestExtensionBase
        /// build a fresh tool view on the next request.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            MenuIcon = null;
            IsDisposed = true;
        }

        public Task Enter(ITestFlowToolHandle handle)
        {
            AppStates.TestFlowHandle = TestFlowHandle = handle;
            AppStates.AppMode = ApplicationStates.ApplicationMode.Offjob;
            AppStates.SetRootPage(ApplicationStates.Page.Home, false);
            distanceUnitService.SetCurrentUnitFromTfm(handle);

            DetectorViewModel detectorViewModel = factory.Get<DetectorViewModel>();
            // The detector view is pushed only when the detector is not connected and the
            // not-connected view is not already showing.
            if (!detectorViewModel.IsConnected && !detectorViewModel.IsNotConnectedViewVisible)
            {
                AppStates.PushModalState(ApplicationStates.ModalPage.DetectorView);
            }

            return Task.CompletedTask;
        }
    }
}
