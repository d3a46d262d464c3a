/*
 * Wraps a SimpleInjector container behind IIoc. Bind methods map to Register, RegisterSingleton or
 * RegisterInstance, and Get methods map to GetInstance. Activation and deactivation callbacks are
 * attached through container initializers, with deactivation deferred to the container scope.
 * SimpleInjector locks registrations once an instance has been requested, so all binding must
 * happen before the first Get. Argument-based Get overloads and rebinding throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Ralsanex.Opm.Core;
using SimpleInjector;
using SimpleInjector.Advanced;
using SimpleInjector.Diagnostics;

namespace IocFramework
{
    public class Ioc : IIoc
    {
        // Registrations are created when first resolved, not all verified on the first resolve
        // (SimpleInjector 5 verifies by default; the callers bind views and view models that need
        // state set before they are made).
        private readonly Container container = new Container { Options = { EnableAutoVerification = false } };
        /// <summary>
        /// Set on the first Dispose call, so later calls do nothing.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Forwards to the container option; while it is false, binding the same service type twice
        /// throws.
        /// </summary>
        public bool AllowOverridingRegistrations
        {
            get => container.Options.AllowOverridingRegistrations;
            set => container.Options.AllowOverridingRegistrations = value;
        }

        public void BindAsSingleton<T1, T2>() where T2 : T1
        {
            container.RegisterSingleton(typeof(T1), typeof(T2));
        }

        public void BindAsSingleton<T1, T2>(Action<IIoc, T2> onActivate, Action<IIoc, T2> onDeactivate) where T2 : T1
        {
            container.RegisterSingleton(typeof(T1), typeof(T2));
            RegisterInitializer<T1, T2>(onActivate, onDeactivate);
        }

        public void BindToInstanceAsSingleton<T1>(T1 instance)
        {
            container.RegisterInstance(typeof(T1), instance);
        }

        /// <summary>
        /// Only T1 becomes the service key; T2 just constrains the type of the instance passed in.
        /// </summary>
        public void BindToInstanceAsSingleton<T1, T2>(T2 instance) where T2 : T1
        {
            container.RegisterInstance(typeof(T1), instance);
        }

        public void BindToSelf<T>(bool suppressTransientWarning = false)
        {
            container.Register(typeof(T));

            // When true, the DisposableTransientComponent diagnostic is suppressed on the
            // registration just made, so diagnostics do not flag a transient T that implements
            // IDisposable.
            if (suppressTransientWarning)
            {
                container.GetRegistration(typeof(T)).Registration.SuppressDiagnosticWarning(DiagnosticType.DisposableTransientComponent,
                    "Reason of suppression");
            }
        }

        void Ralsanex.Mvvm.IIoc.BindToSelf<T>()
        {
            BindToSelf<T>();
        }

        /// <summary>
        /// The implementation is a runtime Type here, so whether it fits T is not checked by the
        /// compiler.
        /// </summary>
        public void BindTypeAsSingleton<T>(Type type)
        {
            container.RegisterSingleton(typeof(T), type);
        }

        public void BindToSelfAsSingleton<T>()
        {
            container.RegisterSingleton(typeof(T), typeof(T));
        }

        public void BindToSelfAsSingleton<T>(Action<IIoc, T> onActivate)
        {
            container.RegisterSingleton(typeof(T), typeof(T));
            RegisterInitializer<T, T>(onActivate);
        }

        public void BindToSelfAsSingleton<T>(Action<IIoc, T> onActivate, Action<IIoc, T> onDeactivate)
        {
            BindToSelfAsSingleton<T>();
            RegisterInitializer<T, T>(onActivate, onDeactivate);
        }

        public T Get<T>()
        {
            return (T) container.GetInstance(typeof(T));
        }

        public object Get(Type type)
        {
            return container.GetInstance(type);
        }

        public T Get<T>(Type type)
        {
            // Casts the resolved object, so Get<IFoo>(typeof(Foo)) works when Foo implements IFoo
            // and throws InvalidCastException otherwise.
            return (T) Get(type);
        }

        public T Get<T>(string argumentName, object argumentValue)
        {
            // Always throws; argument-driven resolution is not offered here.
            throw new NotSupportedException();
        }

        public T Get<T>(Dictionary<string, object> arguments)
        {
            throw new NotSupportedException();
        }

        public bool IsBound<T>()
        {
            // True when the container returns a registration for T; null means none.
            return container.GetRegistration(typeof(T)) != null;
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
        /// Applies to every resolved component that implements IAsyncInitialization, whichever Bind
        /// call registered it.
        /// </summary>
        public void RegisterAwaitAsyncInitialization()
        {
            // The initializer blocks until Initialization finishes, so resolution returns an
            // initialized component and a fault surfaces during resolution.
            container.RegisterInitializer<IAsyncInitialization>(c => c.Initialization.GetAwaiter().GetResult());
        }

        private void RegisterInitializer<T1, T2>(Action<IIoc, T2> onActivate) where T2 : T1

        {
            RegisterInitializer<T1, T2>(onActivate, null);
        }
        
        /// <summary>
        /// The predicate matches any registration whose implementation type is T2 or derives from
        /// it, so a subclass bound elsewhere also gets these callbacks. For a singleton the
        /// delegate runs once, at first creation, so the deactivation hook is queued once.
        /// </summary>
        private void RegisterInitializer<T1, T2>(Action<IIoc, T2> onActivate, Action<IIoc, T2> onDeactivate)
            where T2 : T1
        {
            // The predicate accepts only registrations whose implementation is a T2, so onActivate
            // runs just for the bound component.
            container.RegisterInitializer(i =>
                {
                    // The cast holds because the predicate has already matched T2.
                    onActivate(this, (T2)i.Instance);

                    // Deactivation is tied to the container scope, which ends when the container
                    // is disposed together with its singletons.
                    if (onDeactivate != null)
                        container.ContainerScope
                            .WhenScopeEnds(() => onDeactivate(this, (T2)i.Instance));
                },
                ic => typeof(T2).IsAssignableFrom(ic.Registration.ImplementationType));
        }

        /// <summary>
        /// With disposing false only the flag is set and the container is not touched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Ends the container scope, running the onDeactivate callbacks queued by
                    // RegisterInitializer.
                    container.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
