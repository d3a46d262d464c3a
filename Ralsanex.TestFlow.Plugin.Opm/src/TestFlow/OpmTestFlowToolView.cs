/*
 * Off-job tool entry point. It wraps a new navigation page rooted at the launch page, registers
 * that page with the navigator, and exposes an icon for the menu. Enter stores the tool handle,
 * switches to Offjob mode, and makes the launch page the root. It also sets the no-measurement
 * view to off-job and restarts the device scan when the device list is neither refreshing nor
 * connected.
 */
using System.Threading.Tasks;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Ralsanex.TestFlowMobile.SDK;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.TestFlow
{

    internal sealed class OpmTestFlowToolView : OpmTestFlowView, ITestFlowToolView
    {
        public bool UsePageAsMainView => true;

        public object MenuIcon { get; private set; }
        
        internal bool IsDisposed=> false;

        /// <summary>
        /// Chains to the private constructor so the same navigation page becomes the base class's
        /// MainView and the navigator's page.
        /// </summary>
        internal OpmTestFlowToolView(Factory factory) : this(new OpmNavigationPage(factory), factory)
        {
        }

        private OpmTestFlowToolView(OpmNavigationPage navigationPage, Factory factory) : base(navigationPage, factory)
        {
            var navigator = factory.Get<INavigator>();
            navigator.SetNavigationPage(navigationPage);

            MenuIcon = new Image {Source = "ic_opm_main_icon.png"};
        }

        public override void Dispose()
        {
            base.Dispose();
            MenuIcon = null;
            
        }

        public Task Enter(ITestFlowToolHandle handle)
        {
            // The handle goes both to the shared state and to the protected property that the base
            // class clears in Dispose.
            AppStates.TestFlowHandle = TestFlowHandle = handle;
            AppStates.AppMode = ApplicationStates.ApplicationMode.Offjob;
            AppStates.SetRootPage(ApplicationStates.Page.OpmLaunch, true);

            var noMeasViewModel = Factory.IocInstance.Get<NoMeasurementViewModel>();
            noMeasViewModel.SetOffJobView();

            var deviceListViewModel = Factory.IocInstance.Get<DeviceListViewModel>();
            if (!deviceListViewModel.IsRefreshing && !deviceListViewModel.IsConnected)
            {
                // StopScan is not awaited, so Scan starts without waiting for the stop to finish.
                deviceListViewModel.StopScan(true).ConfigureAwait(false);
                deviceListViewModel?.Scan();
            }
            return Task.CompletedTask;
        }
    }
}
