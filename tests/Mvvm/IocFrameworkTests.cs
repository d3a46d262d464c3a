/*
 * Checks the Ioc container's bindings, used both through a Factory and through the Mvvm IIoc
 * interface. A singleton binding yields one shared instance, a self binding builds a new object on
 * each Get, and rebinding throws NotSupportedException.
 */
using System;
using IocFramework;
using Xunit;

namespace TestFlowMobile.Tests.Mvvm
{
    /// <summary>
    /// The OPM plug-in's SimpleInjector container, also used through the Ralsanex.Mvvm contract.
    /// </summary>
    public class IocFrameworkTests
    {
        public interface IStorage { }
        public class Storage : IStorage { }
        public class Session { public Session(IStorage storage) { Storage = storage; } public IStorage Storage; }

        /// <summary>
        /// A Factory subclass built over the container passed in, giving the test access to
        /// Factory.Get.
        /// </summary>
        private class PluginFactory : Factory
        {
            public PluginFactory(IIoc kernel) : base(kernel) { }
        }

        [Fact]
        public void SingletonsAreSharedAndSelfBindingsAreNew()
        {
            using (var ioc = new Ioc())
            {
                ioc.BindAsSingleton<IStorage, Storage>();
                ioc.BindToSelf<Session>();
                var factory = new PluginFactory(ioc);

                var first = factory.Get<Session>();
                var second = factory.Get<Session>();

                Assert.NotSame(first, second);
                // Each Session is built anew, yet both receive the same Storage singleton through
                // their constructor.
                Assert.Same(first.Storage, second.Storage);
            }
        }

        [Fact]
        public void ContainerServesTheMvvmContract()
        {
            using (var ioc = new Ioc())
            {
                Ralsanex.Mvvm.IIoc mvvm = ioc;
                // A binding made by Type object must resolve to the same singleton that is
                // injected into Session.
                mvvm.BindTypeAsSingleton<IStorage>(typeof(Storage));
                mvvm.BindToSelf<Session>();

                Assert.IsType<Storage>(mvvm.Get(typeof(IStorage)));
                Assert.Same(mvvm.Get<IStorage>(), mvvm.Get<Session>().Storage);
            }
        }

        [Fact]
        public void RebindingIsRefused()
        {
            using (var ioc = new Ioc())
            {
                Assert.Throws<NotSupportedException>(() => ioc.RebindAsSingleton<IStorage, Storage>());
            }
        }
    }
}
