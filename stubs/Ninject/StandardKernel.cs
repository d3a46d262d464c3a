// Stand-in for Ninject's StandardKernel: bindings per service type, transient and singleton
// scopes, activation and deactivation actions, constructor injection (constructor arguments
// matched by parameter name, bound types, and concrete types bound to themselves on first use).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Modules;
using Ninject.Parameters;
using Ninject.Planning.Bindings;
using Ninject.Syntax;

namespace Ninject
{
    public class StandardKernel : IKernel
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Type, List<Binding>> _bindings = new Dictionary<Type, List<Binding>>();

        /// <summary>Singletons in the order they were made, deactivated in reverse on Dispose.</summary>
        private readonly List<(Binding Binding, object Instance)> _activated = new List<(Binding, object)>();

        public StandardKernel(params INinjectModule[] modules)
        {
            foreach (INinjectModule module in modules ?? new INinjectModule[0])
            {
                module.OnLoad(this);
            }
        }

        public bool IsDisposed { get; private set; }

        public BindingBuilder<T> Bind<T>()
        {
            return new BindingBuilder<T>(AddBinding(typeof(T)), this);
        }

        public BindingBuilder<object> Bind(Type service)
        {
            return new BindingBuilder<object>(AddBinding(service), this);
        }

        public BindingBuilder<T> Rebind<T>()
        {
            Unbind<T>();
            return Bind<T>();
        }

        /// <summary>
        /// Removes the bindings; singletons they made stay alive until the kernel is disposed.
        /// </summary>
        public void Unbind<T>()
        {
            lock (_sync)
            {
                _bindings.Remove(typeof(T));
            }
        }

        public IEnumerable<IBinding> GetBindings(Type service)
        {
            lock (_sync)
            {
                return _bindings.TryGetValue(service, out List<Binding> list) ? list.ToArray() : new IBinding[0];
            }
        }

        public T Get<T>(params IParameter[] parameters)
        {
            return (T)Get(typeof(T), parameters);
        }

        public object Get(Type service, params IParameter[] parameters)
        {
            return Resolve(FindBinding(service), parameters);
        }

        public void Dispose()
        {
            List<(Binding Binding, object Instance)> activated;
            lock (_sync)
            {
                if (IsDisposed)
                {
                    return;
                }
                IsDisposed = true;
                activated = _activated.ToList();
                _activated.Clear();
                _bindings.Clear();
            }

            activated.Reverse();
            var disposed = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach ((Binding binding, object instance) in activated)
            {
                foreach (Action<object> deactivation in binding.Deactivations)
                {
                    deactivation(instance);
                }
                if (instance is IDisposable disposable && disposed.Add(instance))
                {
                    disposable.Dispose();
                }
            }
        }

        private Binding AddBinding(Type service)
        {
            var binding = new Binding(service);
            lock (_sync)
            {
                if (!_bindings.TryGetValue(service, out List<Binding> list))
                {
                    list = new List<Binding>();
                    _bindings[service] = list;
                }
                list.Add(binding);
            }
            return binding;
        }

        /// <summary>
        /// The one binding of the service; a concrete type without a binding gets a transient
        /// self-binding here.
        /// </summary>
        private Binding FindBinding(Type service)
        {
            lock (_sync)
            {
                if (_bindings.TryGetValue(service, out List<Binding> list) && list.Count > 0)
                {
                    if (list.Count > 1)
                    {
                        throw new ActivationException($"Error activating {service.Name}: more than one matching bindings are available.");
                    }
                    return list[0];
                }
                if (!IsSelfBindable(service))
                {
                    throw new ActivationException($"Error activating {service.Name}: no matching bindings are available, and the type is not self-bindable.");
                }
                // The implicit self-binding stays in the list. A later Bind of the same type
                // therefore adds a second binding, and the next lookup throws the more-than-one
                // error in this stub, where Ninject prefers an explicit binding over an implicit
                // one.
                Binding binding = AddBinding(service);
                binding.IsImplicit = true;
                binding.Provider = ctx => Construct(service, ctx.Parameters);
                return binding;
            }
        }

        private object Resolve(Binding binding, IParameter[] parameters)
        {
            if (binding.Provider == null)
            {
                throw new ActivationException($"Error activating {binding.Service.Name}: the binding has no target.");
            }
            if (!binding.IsSingleton)
            {
                object instance = binding.Provider(new ResolutionContext(this, parameters));
                Activate(binding, instance);
                return instance;
            }
            // The instance is kept before its activation actions run, so an action that asks the
            // kernel for the same service gets this instance instead of making another.
            lock (binding)
            {
                if (!binding.HasInstance)
                {
                    binding.Instance = binding.Provider(new ResolutionContext(this, parameters));
                    binding.HasInstance = true;
                    lock (_sync)
                    {
                        _activated.Add((binding, binding.Instance));
                    }
                    Activate(binding, binding.Instance);
                }
                return binding.Instance;
            }
        }

        private static void Activate(Binding binding, object instance)
        {
            foreach (Action<object> activation in binding.Activations)
            {
                activation(instance);
            }
        }

        /// <summary>
        /// Builds the type with the public constructor that can be filled with the most
        /// parameters: a constructor argument of the parameter's name, else a bound or
        /// self-bindable type, else the parameter's default value.
        /// </summary>
        internal object Construct(Type type, IParameter[] parameters)
        {
            ConstructorInfo[] constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance);
            if (constructors.Length == 0)
            {
                throw new ActivationException($"Error activating {type.Name}: no constructor was available to create an instance.");
            }
            ConstructorArgument[] arguments = (parameters ?? new IParameter[0]).OfType<ConstructorArgument>().ToArray();

            // The first key puts constructors whose parameters can all be filled ahead of the
            // others, and the second prefers more parameters. Among equals, the constructor that
            // reflection lists first is taken in this stub, where Ninject throws an
            // ActivationException when constructors score the same.
            ConstructorInfo best = constructors
                .OrderByDescending(c => c.GetParameters().All(p => CanFill(p, arguments)) ? 1 : 0)
                .ThenByDescending(c => c.GetParameters().Length)
                .First();

            object[] values = best.GetParameters().Select(p => Fill(type, p, arguments)).ToArray();
            try
            {
                return best.Invoke(values);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private bool CanFill(ParameterInfo parameter, ConstructorArgument[] arguments)
        {
            return arguments.Any(a => a.Name == parameter.Name)
                   || GetBindings(parameter.ParameterType).Any()
                   || IsSelfBindable(parameter.ParameterType)
                   || parameter.HasDefaultValue;
        }

        private object Fill(Type owner, ParameterInfo parameter, ConstructorArgument[] arguments)
        {
            ConstructorArgument argument = arguments.FirstOrDefault(a => a.Name == parameter.Name);
            if (argument != null)
            {
                return argument.Value;
            }
            if (GetBindings(parameter.ParameterType).Any() || IsSelfBindable(parameter.ParameterType))
            {
                return Get(parameter.ParameterType);
            }
            if (parameter.HasDefaultValue)
            {
                return parameter.DefaultValue;
            }
            throw new ActivationException(
                $"Error activating {parameter.ParameterType.Name}: no matching bindings are available for parameter {parameter.Name} of the constructor of {owner.Name}.");
        }

        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string)
                   && !typeof(Delegate).IsAssignableFrom(type) && !type.IsArray;
        }
    }
}
