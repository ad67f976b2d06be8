/*
 * Adapts a Devart.IoC container to the IIocContainer and IIocContainerBuilder interfaces that the
 * add-in and its version-specific registration module use. Registrations forward only the service
 * and component types, using Singleton lifestyle for the RegisterSingletone overloads and the
 * container's default otherwise. Resolve overloads look up by type alone. There is a single
 * container: the indexer hands back this wrapper for any id, and Id is Guid.Empty.
 */
using System;
using Devart.Shell;
using Container = Devart.IoC.IocContainer;
using Lifestyle = Devart.IoC.IocLifestyle;

namespace Devart.DbForge.MSSMS.AddIn
{
    class IocContainerWrapper : IIocContainer, IIocContainerBuilder, IDisposable
    {
        private Container container;

        public IocContainerWrapper()
        {
            container = new Container();
            // Services that take the container itself, such as the node extension manager, get this wrapper.
            container.Add(typeof(IIocContainer), this);
        }

        #region IIocContainer Members

        public IIocContainerBuilder CreateContainer(Guid id)
        {
            return null;
        }

        public bool IsRegistered<T>()
        {
            return container.CanResolve(typeof(T));
        }

        public void Register(Type component, Type service, string serviceName)
        {
            // serviceName is dropped, so registrations of one service type under different names
            // are not kept apart by name.
            container.Add(service, component);
        }

        public void Register(Type component, Type service)
        {
            container.Add(service, component);
        }

        public void RegisterSingletone(Type component, Type service, string serviceName)
        {
            container.Add(service, component, Lifestyle.Singleton);
        }

        public void RegisterSingletone(Type component, Type service)
        {
            container.Add(service, component, Lifestyle.Singleton);
        }

        public IIocDependency<T> CreateDependency<T>() where T : class
        {
            throw new NotImplementedException();
        }

        public Guid Id
        {
            get
            {
                return Guid.Empty;
            }
        }

        public object Resolve(Type serviceType, string serviceName, params object[] args)
        {
            // serviceName and args are ignored; resolution uses the type only.
            return container.Resolve(serviceType);
        }

        public T Resolve<T>(string serviceName, params object[] args) where T : class
        {
            return container.Resolve<T>();
        }

        public object Resolve(Type serviceType, params object[] args)
        {
            return container.Resolve(serviceType);
        }
        #endregion

        #region IIocContainerBuilder Members

        public IIocContainer this[Guid id]
        {
            get { return this; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Disposes the inner container, which also holds this wrapper as its IIocContainer
            // registration.
            container.Dispose();
        }
        #endregion
    }
}
