/*
 * Declares a dependency-injection container. Types are registered to themselves, from an interface
 * to an implementation, or to an existing instance, mostly as singletons, and are then resolved by
 * type. Singleton bindings can take activation and deactivation callbacks that receive both the
 * container and the instance.
 */
using System;
using System.Collections.Generic;

namespace Ralsanex.Olx.Core
{
    public interface IIoc : IDisposable
    {

        bool AllowOverridingRegistrations { get; set; }

        T Get<T>();
        Object Get(Type type);
        T Get<T>(Type type);
        /// <summary>
        /// Resolves with one named argument; the dictionary overload passes several named arguments
        /// at once.
        /// </summary>
        T Get<T>(string argumentName, object argumentValue);
        T Get<T>(Dictionary<String, Object> arguments);

        void BindToSelf<T>(bool suppressTransientWarning = false);

        void BindToSelfAsSingleton<T>();
        void BindToSelfAsSingleton<T>(Action<IIoc, T> onActivate);
        void BindToSelfAsSingleton<T>(Action<IIoc, T> onActivate, Action<IIoc, T> onDeactivate);

        void BindAsSingleton<T1, T2>() where T2 : T1;
        void BindAsSingleton<T1, T2>(Action<IIoc, T2> onActivate, Action<IIoc, T2> onDeactivate) where T2 : T1;

        void RebindAsSingleton<T1, T2>() where T2 : T1;
        void RebindAsSingleton<T1, T2>(Action<IIoc, T2> onActivate, Action<IIoc, T2> onDeactivate) where T2 : T1;

        void BindToInstanceAsSingleton<T1>(T1 instance);
        void BindToInstanceAsSingleton<T1, T2>(T2 instance) where T2 : T1; //used for iteration test

        bool IsBinded<T>();

        /// <summary>
        /// Verifies an Ioc to access the service's Initialization task.
        /// </summary>
        void RegisterAwaitAsyncInitialization();
    }
}
