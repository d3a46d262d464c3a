/*
 * Base for view models that talk over a message hub. Subscribe records the token each subscription
 * returns, so that ClearSubscriptions, which Dispose calls, unsubscribes every handler this object
 * registered and no others.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Easy.MessageHub;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base
{
    public class BaseViewModel : BindableObject, IDisposable
    {
        private readonly IMessageHub messageHub;
        /// <summary>
        /// Holds the tokens from messageHub.Subscribe so each can be passed back to Unsubscribe.
        /// The list is emptied afterwards, so a second Dispose unsubscribes nothing.
        /// </summary>
        private readonly List<Guid> subscriptions = new List<Guid>();

        protected BaseViewModel(IMessageHub messageHub)
        {
            this.messageHub = messageHub;
        }

        protected void Subscribe<T>(Action<T> action)
        {
            var subscription = messageHub.Subscribe(action);
            subscriptions.Add(subscription);
        }

        protected void Publish<T>(T message)
        {
            messageHub.Publish(message);
        }

        protected void ClearSubscriptions()
        {
            foreach (var subscription in subscriptions)
            {
                messageHub.Unsubscribe(subscription);
            }
            subscriptions.Clear();
        }

        public virtual void Dispose()
        {
            ClearSubscriptions();
        }
    }
}
