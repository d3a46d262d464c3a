/*
 * Declares the container operations the application binds and resolves through. It extends the
 * Ralsanex.Mvvm interface with self, singleton, instance and argument-based members.
 */
using System;
using System.Collections.Generic;

namespace IocFramework
{
    public interface IIoc: Ralsanex.Mvvm.IIoc
    { 
        bool AllowOverridingRegistrations { get; set; }
        T Get<T>();
        object Get(Type type);
        T Get<T>(Type type);
        T Get<T>(string argumentName, object argumentValue);
        T Get<T>(Dictionary<string, object> arguments);
        /// <summary>
        /// suppressTransientWarning defaults to false, so a plain call keeps the container's
        /// transient diagnostics in place.
        /// </summary>
        void BindToSelf<T>(bool suppressTransientWarning = false);
        void BindToSelfAsSingleton<T>();
        void BindToSelfAsSingleton<T>(Action<IIoc, T> onActivate);
        /// <summary>
        /// onDeactivate pairs with onActivate for the same component, and the implementation runs
        /// it when the container is disposed.
        /// </summary>
        void BindToSelfAsSingleton<T>(Action<IIoc, T> onActivate, Action<IIoc, T> onDeactivate);
        void BindAsSingleton<T1, T2>() where T2 : T1;
        void BindAsSingleton<T1, T2>(Action<IIoc, T2> onActivate, Action<IIoc, T2> onDeactivate) where T2 : T1;
        void RebindAsSingleton<T1, T2>() where T2 : T1;
        void RebindAsSingleton<T1, T2>(Action<IIoc, T2> onActivate, Action<IIoc, T2> onDeactivate) where T2 : T1;
        void BindToInstanceAsSingleton<T1>(T1 instance);
        void BindToInstanceAsSingleton<T1, T2>(T2 instance) where T2 : T1;
        bool IsBound<T>();
        void RegisterAwaitAsyncInitialization();
    }
}
