/*
 * Passes each OnCurrentMeasureUpdated message from the message hub on to the Refreshscroll event,
 * so that a subscribed view can react to a measurement update; when no handler is attached,
 * nothing happens.
 */
using System;
using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class LinkDetailsViewModel : BaseViewModel
    {
        public LinkDetailsViewModel(IMessageHub messageHub) 
            : base(messageHub)
        {
            this.Subscribe<OnCurrentMeasureUpdated>(this.UpdatedCurrentMeasure);
        }

        public delegate void RefreshScroll();

        public event RefreshScroll Refreshscroll;

        private void UpdatedCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            if (this.Refreshscroll != null)
            {
                this.Refreshscroll.Invoke();
            }
        }
    }
}
