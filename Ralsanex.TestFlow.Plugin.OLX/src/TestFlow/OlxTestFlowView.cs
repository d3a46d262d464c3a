/*
 * Base class for the test-flow views. At construction it resolves ApplicationStates and the
 * message hub from the factory and stores the main view object. It then turns the host's lifecycle
 * events into hub messages.
 */
using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Views;
using Ralsanex.TestFlowMobile.SDK;
using System;

namespace Ralsanex.TestFlow.Plugin.OLX.TestFlow
{
    public abstract class OlxTestFlowView : ITestFlowView, IDisposable
    {
        private readonly Factory factory;

        private readonly IMessageHub messageHub;

        protected ITestFlowViewHandle TestFlowHandle { get; set; }

        public bool InError { get; private set; }

        public object MainView { get; protected set; }

        public ApplicationStates AppStates { get; set; }

        internal OlxTestFlowView(object mainView, Factory factory)
        {
            this.factory = factory;

            AppStates = factory.Get<ApplicationStates>();

            messageHub = factory.Get<IMessageHub>();

            MainView = mainView;
        }

        /// <summary>
        /// Dispose only drops the reference to the test-flow handle.
        /// </summary>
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

        /// <summary>
        /// Only the exact, case-sensitive names "LocationON" and "LocationOFF" publish
        /// LocationEnableChanged with true or false; every other event name is ignored.
        /// </summary>
        public void NotifyLifeCycleEvent(string eventName)
        {
            switch(eventName) 
            {
                case "LocationON":
                    messageHub.Publish(new LocationEnableChanged(true));
                    break;
                case "LocationOFF":
                    messageHub.Publish(new LocationEnableChanged(false));
                    break;
            }
        }
    }
}
