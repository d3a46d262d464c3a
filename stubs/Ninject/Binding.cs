// Stand-in for Ninject: one binding of a service type and the fluent syntax that fills it.
using System;
using System.Collections.Generic;
using Ninject.Activation;
using Ninject.Parameters;
using Ninject.Planning.Bindings;

namespace Ninject.Planning.Bindings
{
    internal sealed class Binding : IBinding
    {
        public Binding(Type service)
        {
            Service = service;
        }

        public Type Service { get; }

        /// <summary>Builds the instance; null until To/ToSelf/ToMethod/ToConstant is given.</summary>
        public Func<ResolutionContext, object> Provider { get; set; }

        public bool IsSingleton { get; set; }

        /// <summary>Added by the kernel for a concrete type asked for without a binding.</summary>
        public bool IsImplicit { get; set; }

        public bool HasInstance { get; set; }

        public object Instance { get; set; }

        public List<Action<object>> Activations { get; } = new List<Action<object>>();

        public List<Action<object>> Deactivations { get; } = new List<Action<object>>();
    }

    internal sealed class ResolutionContext : IContext
    {
        public ResolutionContext(IKernel kernel, IParameter[] parameters)
        {
            Kernel = kernel;
            Parameters = parameters ?? new IParameter[0];
        }

        public IKernel Kernel { get; }

        public IParameter[] Parameters { get; }
    }
}

namespace Ninject.Syntax
{
    /// <summary>
    /// Fluent syntax of a binding: the target (To, ToSelf, ToMethod, ToConstant), then the scope,
    /// then the activation and deactivation actions. After To&lt;TImplementation&gt; the actions
    /// receive the implementation type.
    /// </summary>
    public sealed class BindingBuilder<T>
    {
        private readonly Binding _binding;
        private readonly StandardKernel _kernel;

        internal BindingBuilder(Binding binding, StandardKernel kernel)
        {
            _binding = binding;
            _kernel = kernel;
        }

        public BindingBuilder<TImplementation> To<TImplementation>()
            where TImplementation : T
        {
            _binding.Provider = ctx => _kernel.Construct(typeof(TImplementation), ctx.Parameters);
            return new BindingBuilder<TImplementation>(_binding, _kernel);
        }

        public BindingBuilder<T> To(Type implementation)
        {
            if (!_binding.Service.IsAssignableFrom(implementation))
            {
                throw new ArgumentException($"{implementation} is not a {_binding.Service}.", nameof(implementation));
            }
            _binding.Provider = ctx => _kernel.Construct(implementation, ctx.Parameters);
            return this;
        }

        public BindingBuilder<T> ToSelf()
        {
            return To(_binding.Service);
        }

        public BindingBuilder<T> ToMethod(Func<IContext, T> method)
        {
            _binding.Provider = ctx => method(ctx);
            return this;
        }

        /// <summary>A constant is one instance by nature, so its binding is a singleton.</summary>
        public BindingBuilder<TImplementation> ToConstant<TImplementation>(TImplementation value)
            where TImplementation : T
        {
            _binding.Provider = ctx => value;
            _binding.IsSingleton = true;
            return new BindingBuilder<TImplementation>(_binding, _kernel);
        }

        public BindingBuilder<T> InTransientScope()
        {
            _binding.IsSingleton = false;
            return this;
        }

        public BindingBuilder<T> InSingletonScope()
        {
            _binding.IsSingleton = true;
            return this;
        }

        public BindingBuilder<T> OnActivation(Action<T> action)
        {
            _binding.Activations.Add(instance => action((T)instance));
            return this;
        }

        public BindingBuilder<T> OnDeactivation(Action<T> action)
        {
            _binding.Deactivations.Add(instance => action((T)instance));
            return this;
        }
    }
}
