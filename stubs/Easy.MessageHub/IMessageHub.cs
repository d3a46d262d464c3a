// Stand-in for the Easy.MessageHub package: the hub contract its callers use.
using System;

namespace Easy.MessageHub
{
    public interface IMessageHub : IDisposable
    {
        void Publish<T>(T message);

        Guid Subscribe<T>(Action<T> action);

        Guid Subscribe<T>(Action<T> action, TimeSpan throttleBy);

        void Unsubscribe(Guid token);
    }
}
