using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using Autofac;
using Autofac.Core;
using Autofac.Extensions.DependencyInjection;
using Autofac.Features.ResolveAnything;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();

        object GetInstance(Type serviceType);
    }

    /// <summary>
    /// Builds the Autofac container: the service collection, the Autofac modules of each registered assembly
    /// (public and internal, once per assembly), single modules and instances. IObservable&lt;T&gt; and
    /// IObserver&lt;T&gt; resolve to one subject per T, the event hub. A concrete type that nothing registers
    /// resolves as one shared instance, if it belongs to one of the program's registered assemblies.
    /// </summary>
    public class ContainerConfiguration : IDisposable
    {
        private readonly ContainerBuilder _builder = new ContainerBuilder();
        private readonly HashSet<Assembly> _assemblies = new HashSet<Assembly>();
        private readonly HashSet<Assembly> _ownAssemblies = new HashSet<Assembly>();
        private IContainer _container;

        public IServiceCollection Services { get; } = new ServiceCollection();

        public void RegisterAssembly(Assembly assembly)
        {
            _ownAssemblies.Add(assembly);
            if (!_assemblies.Add(assembly))
                return;
            foreach (var type in assembly.GetTypes().Where(t => typeof(IModule).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null))
                _builder.RegisterModule((IModule)Activator.CreateInstance(type, true));
        }

        public void RegisterModule(IModule module)
        {
            _ownAssemblies.Add(module.GetType().Assembly);
            _builder.RegisterModule(module);
        }

        public void RegisterInstance<T>(T instance) where T : class => _builder.RegisterInstance(instance).As<T>().ExternallyOwned();

        public IServiceLocator Configure()
        {
            _builder.Populate(Services);
            // One registration per service: a generic registration with two services fails on its second use
            // (Autofac.Extensions.DependencyInjection's middleware is added to an already built pipeline).
            _builder.RegisterGeneric(typeof(EventHub<>)).SingleInstance();
            _builder.RegisterGeneric((c, t) => c.Resolve(typeof(EventHub<>).MakeGenericType(t))).As(typeof(IObservable<>));
            _builder.RegisterGeneric((c, t) => c.Resolve(typeof(EventHub<>).MakeGenericType(t))).As(typeof(IObserver<>));
            _builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource(t => _ownAssemblies.Contains(t.Assembly))
                .WithRegistrationsAs(r => r.SingleInstance()));
            _builder.Register(_ => _container).As<IContainer>().ExternallyOwned();
            _builder.RegisterType<ServiceLocator>().As<IServiceLocator>().SingleInstance();
            _container = _builder.Build();
            return _container.Resolve<IServiceLocator>();
        }

        public void Dispose() => _container?.Dispose();

        private sealed class ServiceLocator : IServiceLocator
        {
            private readonly ILifetimeScope _scope;

            public ServiceLocator(ILifetimeScope scope)
            {
                _scope = scope;
            }

            public T GetInstance<T>() => (T)_scope.Resolve(typeof(T));

            public object GetInstance(Type serviceType) => _scope.Resolve(serviceType);
        }

        /// <summary>One subject per event type: what is written to IObserver&lt;T&gt; reaches every IObservable&lt;T&gt; subscriber.</summary>
        private sealed class EventHub<T> : ISubject<T>, IDisposable
        {
            private readonly Subject<T> _subject = new Subject<T>();

            public void OnNext(T value) => _subject.OnNext(value);

            public void OnError(Exception error) => _subject.OnError(error);

            public void OnCompleted() => _subject.OnCompleted();

            public IDisposable Subscribe(IObserver<T> observer) => _subject.Subscribe(observer);

            public void Dispose() => _subject.Dispose();
        }
    }
}
