// Stand-in for Ninject: the kernel contract, modules, parameters, context, bindings and the error
// the kernel raises, as the app's Ioc uses them.
using System;
using System.Collections.Generic;
using Ninject.Parameters;
using Ninject.Planning.Bindings;
using Ninject.Syntax;

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        bool IsDisposed { get; }

        BindingBuilder<T> Bind<T>();

        BindingBuilder<object> Bind(Type service);

        /// <summary>Removes the bindings of T, then starts a new one.</summary>
        BindingBuilder<T> Rebind<T>();

        void Unbind<T>();

        T Get<T>(params IParameter[] parameters);

        object Get(Type service, params IParameter[] parameters);

        IEnumerable<IBinding> GetBindings(Type service);
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }

        public ActivationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace Ninject.Modules
{
    /// <summary>A set of bindings the kernel loads when it is created.</summary>
    public interface INinjectModule
    {
        void OnLoad(IKernel kernel);
    }
}

namespace Ninject.Parameters
{
    public interface IParameter
    {
        string Name { get; }
    }

    /// <summary>A value handed to the constructor parameter of the same name.</summary>
    public class ConstructorArgument : IParameter
    {
        public ConstructorArgument(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}

namespace Ninject.Activation
{
    /// <summary>What a method binding is called with.</summary>
    public interface IContext
    {
        IKernel Kernel { get; }
    }
}

namespace Ninject.Planning.Bindings
{
    public interface IBinding
    {
        Type Service { get; }
    }
}
