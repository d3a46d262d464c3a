/*
 * Base for OLX test flow views: it exposes the main view object and the application states, and
 * forwards platform life-cycle events onto the message hub. The constructor resolves
 * ApplicationStates and IMessageHub from the factory given to it. Dispose only drops the test flow
 * handle.
 */
using System;
using Easy.MessageHub;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.Views;
using Ralsanex.TestFlowMobile.SDK;
using Rg.Plugins.Popup.Services;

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

        /// <summary>
        /// Internal, so only code in this assembly can derive from or construct these views.
        /// </summary>
        internal OlxTestFlowView(object mainView,
            Factory factory)
        {
            this.factory = factory;
            AppStates = factory.Get<ApplicationStates>();
            messageHub = factory.Get<IMessageHub>();

            MainView = mainView;
        }

        public virtual void Dispose()
        {
            TestFlowHandle = null;
        }

        /// <summary>
        /// Showing and hiding notifications are accepted but trigger no work here.
        /// </summary>
        public void NotifyViewShowing()
        {

        }

        public void NotifyViewHiding()
        {

        }

        public void NotifyLifeCycleEvent(string eventName)
        {
            // "LocationON" and "LocationOFF" become LocationEnableChanged messages carrying true
            // and false, and every other event name is ignored.
            switch (eventName)
            {
                case "LocationON": messageHub.Publish(new LocationEnableChanged(true)); break;
                case "LocationOFF": messageHub.Publish(new LocationEnableChanged(false)); break;
            }
        }
    }
}
