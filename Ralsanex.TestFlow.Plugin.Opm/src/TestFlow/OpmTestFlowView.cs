/*
 * Base class for the plugin's test flow views. It holds the main view, the shared application
 * state and a message hub. It turns host life-cycle event names into hub messages: "LocationON"
 * and "LocationOFF" become LocationEnableChanged with true or false, and "OffJobExtensionOFF"
 * becomes SwitchOutFromOffJobMode. Names must match exactly, and any other name is ignored.
 * Dispose clears the stored handle, and subclasses extend it.
 */
using Easy.MessageHub;
using Ralsanex.Opm.BleDeviceApi;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.Opm.TestFlow
{
    internal abstract class OpmTestFlowView : ITestFlowView
    {
        private readonly IMessageHub messageHub;
        protected ITestFlowViewHandle TestFlowHandle { get; set; }

        public object MainView { get; }

        protected ApplicationStates AppStates { get; }

        internal OpmTestFlowView(object mainView, Factory factory)
        {
            factory.Get<IMessageHub>();
            AppStates = factory.Get<ApplicationStates>();
            messageHub = factory.Get<IMessageHub>();

            MainView = mainView;
        }

        public virtual void Dispose()
        {
            TestFlowHandle = null;
        }

        public void NotifyViewShowing()
        {
        }

        public void NotifyViewHiding()
        {
        }

        public void NotifyLifeCycleEvent(string eventName)
        {
            // Ordinal string equality, so "locationon" or an event name with extra spaces
            // publishes nothing.
            if (eventName == "LocationON")
            {
                messageHub.Publish(new LocationEnableChanged(true));
            }
            else if (eventName == "LocationOFF")
            {
                messageHub.Publish(new LocationEnableChanged(false));

            }
            else if (eventName == "OffJobExtensionOFF")
            {
                messageHub.Publish(new SwitchOutFromOffJobMode());
            }
        }
    }
}
