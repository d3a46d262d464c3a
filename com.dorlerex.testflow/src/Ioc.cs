/*
 * Wraps a Ninject kernel behind the IIoc interface so the app can register and resolve services
 * through one process-wide container. The constructor creates the kernel, publishes the instance
 * through the static Instance property and registers itself as IIoc. Bind methods add a binding
 * for a service type, while Rebind methods first remove any existing bindings for it. Resolution
 * goes through the Get overloads, which can pass named constructor arguments. A separate
 * single-scope mode disposes the previously handed-out object whenever a new one is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Mvvm;
using Ninject;
using Ninject.Modules;
using Ninject.Parameters;

namespace Ralsanex.TestFlowNGMobile.App
{
    /// <summary>
    /// Bindings accumulate in the kernel, so call order matters: Bind adds alongside existing
    /// bindings, and Rebind replaces them.
    /// </summary>
    internal class Ioc : IIoc, IDisposable
    {
        private bool _currentlyDisposing;
        private readonly IKernel _kernel;

        /// <summary>
        /// Holds, per service type registered with BindInSingleScope, the most recent instance
        /// created, so it can be disposed on the next request.
        /// </summary>
        private readonly Dictionary<Type, IDisposable> _disposables = new Dictionary<Type, IDisposable>();

        public Ioc()
        {
            // Only one container may exist per process; a second construction throws before any
            // kernel is built.
            if (Instance != null)
            {
                throw new Exception("Ioc instancied 2 times");
            }
            _kernel = new StandardKernel(new INinjectModule[]
            {
            });
            Instance = this;

            // Registering the container as a constant IIoc lets services receive it through
            // constructor injection.
            this.BindToInstanceAsSingleton<IIoc, Ioc>(this);
        }

        public void Dispose()
        {
            // The flag and the IsDisposed check make any repeated or re-entrant call to Dispose do
            // nothing.
            if (_kernel.IsDisposed == false && _currentlyDisposing == false)
            {
                _currentlyDisposing = true;
                _kernel.Dispose();
            }
        }

        public static IIoc Instance { get; private set; }

        public T Get<T>()
        {
            ValidateTypeIsBound(typeof(T));
            return _kernel.Get<T>();
        }

        public object Get(Type type)
        {
            ValidateTypeIsBound(type);
            return _kernel.Get(type);
        }

        public T Get<T>(Type type)
        {
            ValidateTypeIsBound(type);
            return (T)Get(type);
        }

        public T Get<T>(string argumentName, object argumentValue)
        {
            ValidateTypeIsBound(typeof(T));
            return _kernel.Get<T>(new ConstructorArgument(argumentName, argumentValue));
        }

        public T Get<T>(Dictionary<string, object> arguments)
        {
            ValidateTypeIsBound(typeof(T));
            // Each pair becomes a ConstructorArgument matched by parameter name, for example
            // {"id": 5} supplies 5 to a constructor parameter named id.
            var args = arguments.Select(kvp => new ConstructorArgument(kvp.Key, kvp.Value)).Cast<IParameter>()
                .ToArray();

            return _kernel.Get<T>(args);
        }

        private void ValidateTypeIsBound(Type type)
        {
        }

        public void UnBind<T>()
        {
            // Unbinding only when a binding exists makes removing an unregistered type do nothing.
            if (IsBound<T>())
            {
                _kernel.Unbind<T>();
            }
        }

        public void Bind<T1, T2>()
            where T2 : T1
        {
            _kernel.Bind<T1>().To<T2>().InTransientScope();
        }

        public void Bind<T>(Func<T> func)
        {
            _kernel.Bind<T>().ToMethod(ioc => func.Invoke())
                .InTransientScope();
        }

        public void BindToSelf<T>()
        {
            _kernel.Bind<T>().ToSelf()
                .InTransientScope();
        }

        public void BindType<T>(Type type)
        {
            _kernel.Bind<T>().To(type)
                .InTransientScope();
        }

        public void BindToSelfAsSingleton<T>()
        {
            _kernel.Bind<T>().ToSelf()
                .InSingletonScope();
        }

        public void BindTypeAsSingleton<T>(Type type)
        {
            _kernel.Bind<T>().To(type)
                .InSingletonScope();
        }

        public void BindTypeAsSingleton<T>(Func<T> func)
        {
            _kernel.Bind<T>().ToMethod(ioc => func.Invoke())
                .InSingletonScope();
        }

        public void BindToSelfAsSingleton<T>(Action<IIoc, T> onActivate)
        {
            _kernel.Bind<T>().ToSelf()
                .InSingletonScope()
                .OnActivation(vm => onActivate(this, vm));
        }

        public void BindToSelfAsSingleton<T>(Action<IIoc, T> onActivate,
            Action<IIoc, T> onDeactivate)
        {
            // A null deactivation callback is replaced with an empty action, so the deactivation
            // hook always has a delegate to run.
            onDeactivate = onDeactivate ?? ((c, o) => { });
            _kernel.Bind<T>().ToSelf()
                .InSingletonScope()
                .OnActivation(vm => onActivate(this, vm))
                .OnDeactivation(vm => onDeactivate(this, vm));
        }

        public void BindAsSingleton<T1, T2>()
            where T2 : T1
        {
            _kernel.Bind<T1>().To<T2>()
                .InSingletonScope();
        }

        public void BindAsSingleton<T1, T2>(
            Action<IIoc, T2> onActivate,
            Action<IIoc, T2> onDeactivate)
            where T2 : T1
        {
            onDeactivate = onDeactivate ?? ((c, o) => { });
            _kernel.Bind<T1>().To<T2>()
                .InSingletonScope()
                .OnActivation(vm => onActivate(this, vm))
                .OnDeactivation(vm => onDeactivate(this, vm));
        }

        public void RebindToSelf<T>()
        {
            _kernel.Rebind<T>().ToSelf()
                .InTransientScope();
        }

        public void Rebind<T>(Func<T> func)
        {
            _kernel.Rebind<T>().ToMethod(context => func.Invoke())
                .InTransientScope();
        }
        public void ReBind<T1, T2>()
            where T2 : T1
        {
            _kernel.Rebind<T1>().To<T2>()
                .InTransientScope();

        }

        public void RebindAsSingleton<T1, T2>()
            where T2 : T1
        {
            _kernel.Rebind<T1>().To<T2>()
                .InSingletonScope();
        }

        public void RebindAsSingleton<T1, T2>(T2 instance)
            where T2 : T1
        {
            // The given object is returned on every resolution; no construction happens.
            _kernel.Rebind<T1>().ToConstant(instance)
                .InSingletonScope();
        }

        public void RebindAsSingleton<T1, T2>(Action<IIoc, T2> onActivate,
            Action<IIoc, T2> onDeactivate)
            where T2 : T1
        {
            onDeactivate = onDeactivate ?? ((c, o) => { });
            _kernel.Rebind<T1>().To<T2>()
                .InSingletonScope()
                .OnActivation(vm => onActivate(this, vm))
                .OnDeactivation(vm => onDeactivate(this, vm));
        }

        public void BindToInstanceAsSingleton<T1>(T1 instance)
        {
            _kernel.Bind<T1>().ToConstant(instance).InSingletonScope();
        }

        public void BindToInstanceAsSingleton<T1, T2>(T2 instance) where T2 : T1
        {
            _kernel.Bind<T1>().ToConstant(instance).InSingletonScope();
        }

        public void RebindToInstanceAsSingleton<T1>(T1 instance)
        {
            _kernel.Rebind<T1>().ToConstant(instance).InSingletonScope();
        }

        public bool IsBound<T>()
        {
            return IsBound(typeof(T));
        }

        public bool IsBound(Type type)
        {
            // A type counts as bound only when it has at least one explicit binding in the kernel.
            return _kernel.GetBindings(type).Any();
        }

        public void BindInSingleScope<T>()
        where T : IDisposable
        {
            // Binds T transiently to SingleScopeMethod, so every resolution runs that method
            // instead of constructing T directly.
            Bind(SingleScopeMethod<T>);
        }

        public void BindManyAsSingleton(Type type1, Type type2, Type type3)
        {
            // Both implementations are registered under type3. Resolving type3 as a single service
            // then meets more than one matching binding, while resolving all of them yields one
            // singleton of each.
            _kernel.Bind(type3).To(type1).InSingletonScope();
            _kernel.Bind(type3).To(type2).InSingletonScope();
        }

        private T SingleScopeMethod<T>()
            where T:IDisposable
        {
            // The object handed out by the previous request is disposed before a new one is
            // created, so each request replaces the last.
            if (_disposables.TryGetValue(typeof(T), out IDisposable disposable))
            {
                disposable.Dispose();
            }
            // Before resolving, T is rebound to itself. If the binding still pointed at this
            // method, Get would call it again without end.
            RebindToSelf<T>();
            T result = Get<T>();
            // Restoring the factory binding sends the next request back through this method. For
            // example, the first request creates A and stores it; the second disposes A, then
            // creates and stores B.
            Rebind(SingleScopeMethod<T>);
            _disposables[typeof(T)] = result;
            return result;
        }

        public void BindToMethodToSelfAsSingleton<T>(object value)
        {
            // The value is cast to T only when T is first resolved, so a value of the wrong type
            // fails at that point, not at binding time.
            _kernel.Bind<T>().ToMethod(ctx => (T)value)
                .InSingletonScope();
        }

        public void BindAsSingletonWithType<T>(Type type)
        {
            _kernel.Bind<T>().To(type).InSingletonScope();
        }
    }
}
