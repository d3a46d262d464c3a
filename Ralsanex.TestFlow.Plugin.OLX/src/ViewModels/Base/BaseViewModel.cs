/*
 * Base view model that routes Subscribe and Publish through an IMessageHub and keeps each
 * subscription token, so ClearSubscriptions, called by Dispose, unsubscribes every handler
 * registered through Subscribe and empties the list.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base
{
    using System;
    using System.Collections.Generic;
    using Easy.MessageHub;
    using Xamarin.Forms;

    public class BaseViewModel : BindableObject, IDisposable
    {
        private readonly IMessageHub _hub;

        private readonly List<Guid> _subscriptions = new List<Guid>();

        protected BaseViewModel(IMessageHub hub)
        {
            _hub = hub;
        }

        protected void Subscribe<T>(Action<T> action)
        {
            var token = _hub.Subscribe(action);
            _subscriptions.Add(token);
        }

        protected void Publish<T>(T message)
        {
            _hub.Publish(message);
        }

        protected void ClearSubscriptions()
        {
            foreach (var subscription in _subscriptions)
            {
                _hub.Unsubscribe(subscription);
            }

            _subscriptions.Clear();
        }

        /// <summary>
        /// Overrides need to call base.Dispose, or the hub keeps delivering messages to this
        /// instance.
        /// </summary>
        public virtual void Dispose()
        {
            ClearSubscriptions();
        }
    }
}
