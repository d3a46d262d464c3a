/*
 * Adapts a SimpleInjector container to the IIoc interface: bindings map to singleton, instance or
 * transient registrations, Get resolves from the container, and optional activate and deactivate
 * callbacks become container initializers and end-of-scope actions. All registrations must come
 * before the first Get, because SimpleInjector locks the container once it resolves and later
 * registrations throw. Disposing disposes the container, which ends its scope and runs the
 * deactivate callbacks.
 */
using System;
using System.Collections.Generic;
using SimpleInjector;
using SimpleInjector.Advanced;
using SimpleInjector.Diagnostics;

namespace Ralsanex.Olx.Core
{
    public class Ioc : IIoc, IDisposable
    {
        /// <summary>
        /// With auto-verification off, the first resolve does not verify the whole object graph, so
        /// a broken registration surfaces only when that service is resolved.
        /// </summary>
        private readonly Container container = new Container { Options = { EnableAutoVerification = false } };

        private bool disposedValue = false;

        /// <summary>
        /// When false, the container throws on a second registration for the same service type.
        /// </summary>
        public bool AllowOverridingRegistrations
        {
            get { return this.container.Options.AllowOverridingRegistrations; }
            set { this.container.Options.AllowOverridingRegistrations = value; }
        }

        public void BindAsSingleton<T1, T2>() where T2 : T1
        {
            this.container.RegisterSingleton(typeof(T1), typeof(T2));
        }

        public void BindAsSingleton<T1, T2>(Action<IIoc, T2> onActivate, Action<IIoc, T2> onDeactivate) where T2 : T1
        {
            this.container.RegisterSingleton(typeof(T1), typeof(T2));
            RegisterInitializer<T1, T2>(onActivate, onDeactivate);
        }

        /// <summary>
        /// Every resolve of T1 returns this same instance.
        /// </summary>
        public void BindToInstanceAsSingleton<T1>(T1 instance)
        {
            this.container.RegisterInstance(typeof(T1), instance);
        }

        public void BindToInstanceAsSingleton<T1, T2>(T2 instance) where T2 : T1
        {
            this.container.RegisterInstance(typeof(T1), instance);
        }

        /// <summary>
        /// Registers T as transient, giving a new instance per resolve; suppressTransientWarning
        /// silences the diagnostic for transient types that implement IDisposable, which the
        /// container does not dispose.
        /// </summary>
        public void BindToSelf<T>(bool suppressTransientWarning = false)
        {
            this.container.Register(typeof(T));
            if (suppressTransientWarning)
            {
                // The suppression is set on the registration just made, so it must follow
                // Register.
                var registration = this.container.GetRegistration(typeof(T)).Registration;
                registration.SuppressDiagnosticWarning(DiagnosticType.DisposableTransientComponent,
                    "Reason of suppression");
            }
        }

        public void BindToSelfAsSingleton<T>()
        {
            this.container.RegisterSingleton(typeof(T), typeof(T));
        }

        public void BindToSelfAsSingleton<T>(Action<IIoc, T> onActivate)
        {
            this.container.RegisterSingleton(typeof(T), typeof(T));
            RegisterInitializer<T, T>(onActivate);
        }

        /// <summary>
        /// The singleton is registered before the callbacks are attached, and the callbacks apply
        /// only to registrations whose implementation is a T.
        /// </summary>
        public void BindToSelfAsSingleton<T>(Action<IIoc, T> onActivate, Action<IIoc, T> onDeactivate)
        {
            BindToSelfAsSingleton<T>();
            RegisterInitializer<T, T>(onActivate, onDeactivate);
        }

        public T Get<T>()
        {
            return (T)this.container.GetInstance(typeof(T));
        }

        public object Get(Type type)
        {
            return this.container.GetInstance(type);
        }

        public T Get<T>(System.Type type)
        {
            return (T)this.Get(type);
        }

        public T Get<T>(string argumentName, object argumentValue)
        {
            throw new NotSupportedException();
        }

        public T Get<T>(Dictionary<string, object> arguments)
        {
            throw new NotSupportedException();
        }

        public bool IsBinded<T>()
        {
            return this.container.GetRegistration(typeof(T)) != null;
        }

        public void RebindAsSingleton<T1, T2>() where T2 : T1
        {
            throw new NotSupportedException();
        }

        public void RebindAsSingleton<T1, T2>(Action<IIoc, T2> onActivate, Action<IIoc, T2> onDeactivate)
            where T2 : T1
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Resolution blocks until Initialization completes, and its exceptions are returned to
        /// the caller.
        /// </summary>
        public void RegisterAwaitAsyncInitialization()
        {
            // Covers every resolved instance that implements IAsyncInitialization, whatever its
            // registration, and blocks the thread calling Get.
            this.container.RegisterInitializer<IAsyncInitialization>(obj =>
            {
                obj.Initialization.GetAwaiter().GetResult();
            });
        }

        private void RegisterInitializer<T1, T2>(Action<IIoc, T2> onActivate) where T2 : T1
        {
            RegisterInitializer<T1, T2>(onActivate, null);
        }

        private void RegisterInitializer<T1, T2>(Action<IIoc, T2> onActivate, Action<IIoc, T2> onDeactivate)
            where T2 : T1
        {
            // The predicate limits the initializer to registrations whose implementation is a T2,
            // so the cast to T2 holds.
            this.container.RegisterInitializer(
                instanceInit =>
                {
                    // Runs once per created instance, so once for a singleton; onActivate must not
                    // be null.
                    onActivate(this, (T2)instanceInit.Instance);
                    if (onDeactivate != null)
                    {
                        // onDeactivate runs when the container scope ends, on container disposal.
                        this.container.ContainerScope
                            .WhenScopeEnds(
                            () => onDeactivate(this, (T2)instanceInit.Instance));
                    }
                }, c => typeof(T2).IsAssignableFrom(c.Registration.ImplementationType));
        }

        #region Dispose pattern

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Disposing the container disposes its singletons and ends the container
                    // scope, which runs the onDeactivate callbacks.
                    this.container.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
