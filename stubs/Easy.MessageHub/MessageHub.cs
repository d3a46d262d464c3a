// Stand-in for the Easy.MessageHub package: an in-process publish/subscribe hub. Every subscriber
// of a message type (or of a type the message derives from) receives each message published of
// that type, synchronously on the publishing thread, in the order of subscription.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Easy.MessageHub
{
    public sealed class MessageHub : IMessageHub
    {
        private readonly object _sync = new object();
        private readonly List<Subscription> _subscriptions = new List<Subscription>();
        private bool _disposed;

        public void Publish<T>(T message)
        {
            Subscription[] snapshot;
            lock (_sync)
            {
                snapshot = _subscriptions.ToArray();
            }

            // The message's own type decides, so a message handed over under a base type still
            // reaches the subscribers of its concrete type.
            Type messageType = message?.GetType() ?? typeof(T);
            foreach (Subscription subscription in snapshot)
            {
                if (!subscription.MessageType.IsAssignableFrom(messageType) || subscription.IsRemoved)
                {
                    continue;
                }
                // A failing subscriber is reported and does not keep the others from the message.
                try
                {
                    subscription.Handle(message);
                }
                catch (Exception e)
                {
                    Debug.WriteLine($"MessageHub: subscriber of {subscription.MessageType.Name} failed: {e}");
                    Console.Error.WriteLine($"MessageHub: subscriber of {subscription.MessageType.Name} failed: {e.Message}");
                }
            }
        }

        public Guid Subscribe<T>(Action<T> action)
        {
            return Subscribe(action, TimeSpan.Zero);
        }

        /// <summary>
        /// With a throttle, the action runs at most once per throttle period; messages published
        /// within the period after a delivered one are dropped for this subscriber.
        /// </summary>
        public Guid Subscribe<T>(Action<T> action, TimeSpan throttleBy)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            var subscription = new Subscription(typeof(T), msg => action((T)msg), throttleBy);
            lock (_sync)
            {
                // A disposed hub delivers nothing more, so a late subscription is not kept.
                if (!_disposed)
                {
                    _subscriptions.Add(subscription);
                }
            }
            return subscription.Token;
        }

        public void Unsubscribe(Guid token)
        {
            lock (_sync)
            {
                int index = _subscriptions.FindIndex(s => s.Token == token);
                if (index >= 0)
                {
                    _subscriptions[index].IsRemoved = true;
                    _subscriptions.RemoveAt(index);
                }
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                foreach (Subscription subscription in _subscriptions)
                {
                    subscription.IsRemoved = true;
                }
                _subscriptions.Clear();
                _disposed = true;
            }
        }

        private sealed class Subscription
        {
            private readonly Action<object> _handler;
            private readonly long _throttleTicks;
            private long _lastDelivered = long.MinValue;

            public Subscription(Type messageType, Action<object> handler, TimeSpan throttleBy)
            {
                Token = Guid.NewGuid();
                MessageType = messageType;
                _handler = handler;
                _throttleTicks = throttleBy.Ticks;
            }

            public Guid Token { get; }

            public Type MessageType { get; }

            public volatile bool IsRemoved;

            public void Handle(object message)
            {
                if (_throttleTicks > 0)
                {
                    long now = Stopwatch.GetTimestamp() * TimeSpan.TicksPerSecond / Stopwatch.Frequency;
                    lock (this)
                    {
                        if (_lastDelivered != long.MinValue && now - _lastDelivered < _throttleTicks)
                        {
                            return;
                        }
                        _lastDelivered = now;
                    }
                }
                _handler(message);
            }
        }
    }
}
