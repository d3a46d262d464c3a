/*
 * Wraps a message hub subscription in an IDisposable, so disposing the handle, for example at the
 * end of a using block, ends the subscription. The extension methods only forward to the two
 * constructors.
 */
using System;
using Easy.MessageHub;

namespace Ralsanex.Olx.DeviceApi
{
    public static class MessageHubExtensions
    {
        public static MessageHubSubscription<T> CreateSubscription<T>(this IMessageHub msgHub, Action<T> action)
        {
            return new MessageHubSubscription<T>(msgHub, action);
        }

        public static MessageHubSubscription<T> CreateSubscription<T>(this IMessageHub msgHub, Action<T> action, TimeSpan throttleBy)
        {
            return new MessageHubSubscription<T>(msgHub, action, throttleBy);
        }
    }

    public class MessageHubSubscription<T> : IDisposable
    {
        private readonly IMessageHub _msgHub;
        /// <summary>
        /// Token returned by Subscribe; Dispose hands it back to Unsubscribe.
        /// </summary>
        private readonly Guid _guid;

        public MessageHubSubscription(IMessageHub msgHub, Action<T> action)
        {
            _msgHub = msgHub;
            _guid = msgHub.Subscribe(action);
        }

        public MessageHubSubscription(IMessageHub msgHub, Action<T> action, TimeSpan throttleBy)
        {
            _msgHub = msgHub;
            // Uses the hub's throttling overload, with throttleBy as the interval.
            _guid = msgHub.Subscribe(action, throttleBy);
        }

        public void Dispose()
        {
            _msgHub.Unsubscribe(_guid);
        }
    }
}
