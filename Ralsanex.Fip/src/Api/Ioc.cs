using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Mvvm;

namespace Ralsanex.Fip.Api
{
    /// <summary>
    /// The container of the FIP API. A service is bound to its implementation, as a singleton or
    /// new on each request; a later binding of a service replaces the earlier one. A concrete type
    /// that is not bound is built on request, and when it is the implementation of a singleton
    /// binding the singleton itself is returned. Constructors get their parameters from the
    /// container, the public constructor with the most parameters being used. Disposing the
    /// container disposes its singletons.
    /// </summary>
    public class Ioc : IIoc
    {
        private class Binding
        {
            public Type Implementation;
            public bool Singleton;
            public object Instance;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<Type, Binding> _bindings = new Dictionary<Type, Binding>();
        private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();

        public T Get<T>()
        {
            return (T)Get(typeof(T));
        }

        public object Get(Type type)
        {
            lock (_lock)
            {
                if (type == typeof(IIoc))
                    return this;

                if (_bindings.TryGetValue(type, out var binding))
                    return Resolve(binding);

                var singleton = _bindings.Values.FirstOrDefault(b => b.Singleton && b.Implementation == type);
                if (singleton != null)
                    return Resolve(singleton);

                if (type.IsInterface || type.IsAbstract)
                    throw new InvalidOperationException($"No binding for {type.FullName}.");

                return Create(type);
            }
        }

        public void BindToSelf<T>()
        {
            Bind(typeof(T), new Binding { Implementation = typeof(T) });
        }

        public void BindToSelfAsSingleton<T>()
        {
            Bind(typeof(T), new Binding { Implementation = typeof(T), Singleton = true });
        }

        public void BindAsSingleton<T1, T2>() where T2 : T1
        {
            Bind(typeof(T1), new Binding { Implementation = typeof(T2), Singleton = true });
        }

        public void RebindAsSingleton<T1, T2>() where T2 : T1
        {
            Bind(typeof(T1), new Binding { Implementation = typeof(T2), Singleton = true });
        }

        public void BindToInstanceAsSingleton<T1>(T1 instance)
        {
            Bind(typeof(T1), new Binding { Implementation = instance.GetType(), Singleton = true, Instance = instance });
        }

        public void BindTypeAsSingleton<T>(Type type)
        {
            Bind(typeof(T), new Binding { Implementation = type, Singleton = true });
        }

        public void Dispose()
        {
            lock (_lock)
            {
                foreach (var singleton in _singletons.Values.OfType<IDisposable>())
                    singleton.Dispose();

                _bindings.Clear();
                _singletons.Clear();
            }
        }

        private void Bind(Type service, Binding binding)
        {
            lock (_lock)
            {
                _bindings[service] = binding;
            }
        }

        private object Resolve(Binding binding)
        {
            if (binding.Instance != null)
                return binding.Instance;

            if (!binding.Singleton)
                return Create(binding.Implementation);

            if (!_singletons.TryGetValue(binding.Implementation, out var instance))
            {
                instance = Create(binding.Implementation);
                _singletons[binding.Implementation] = instance;
            }

            return instance;
        }

        private object Create(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
                throw new InvalidOperationException($"{type.FullName} has no public constructor.");

            var arguments = constructor.GetParameters().Select(parameter => Get(parameter.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
