// Stand-in for the maker's shell service container: services by type (over Devart.IoC), the
// container itself as IIocContainer, and one child container per provider id.
using System;
using System.Collections.Generic;
using Devart.IoC;

namespace Devart.Shell
{
    public class ShellContainer : IIocContainerBuilder
    {
        readonly IocContainer container = new IocContainer();
        readonly Dictionary<Guid, ShellContainer> providers = new Dictionary<Guid, ShellContainer>();

        public ShellContainer() : this(Guid.Empty)
        {
        }

        ShellContainer(Guid id)
        {
            Id = id;
            container.Add(typeof(IIocContainer), this);
        }

        public Guid Id { get; private set; }

        /// <summary>
        /// The container of a provider, made on first use.
        /// </summary>
        public IIocContainer this[Guid id]
        {
            get
            {
                lock (providers)
                {
                    ShellContainer provider;
                    if (!providers.TryGetValue(id, out provider))
                        providers[id] = provider = new ShellContainer(id);
                    return provider;
                }
            }
        }

        public IIocContainerBuilder CreateContainer(Guid id)
        {
            return (IIocContainerBuilder)this[id];
        }

        public bool IsRegistered<T>()
        {
            return container.CanResolve(typeof(T));
        }

        public void Register(Type component, Type service, string serviceName)
        {
            Register(component, service);
        }

        public void Register(Type component, Type service)
        {
            container.Add(service, component);
        }

        public void RegisterSingletone(Type component, Type service, string serviceName)
        {
            RegisterSingletone(component, service);
        }

        public void RegisterSingletone(Type component, Type service)
        {
            container.Add(service, component, IocLifestyle.Singleton);
        }

        public IIocDependency<T> CreateDependency<T>() where T : class
        {
            throw new NotSupportedException();
        }

        public object Resolve(Type serviceType, string serviceName, params object[] args)
        {
            return container.Resolve(serviceType);
        }

        public T Resolve<T>(string serviceName, params object[] args) where T : class
        {
            return (T)container.Resolve(typeof(T));
        }

        public object Resolve(Type serviceType, params object[] args)
        {
            return container.Resolve(serviceType);
        }
    }
}
