// Stand-in for the container contracts of the maker's shell (Devart.Shell), as the add-in calls them.
using System;

namespace Devart.Shell
{
    public interface IIocContainer
    {
        IIocContainerBuilder CreateContainer(Guid id);
        bool IsRegistered<T>();
        void Register(Type component, Type service, string serviceName);
        void Register(Type component, Type service);
        void RegisterSingletone(Type component, Type service, string serviceName);
        void RegisterSingletone(Type component, Type service);
        IIocDependency<T> CreateDependency<T>() where T : class;
        Guid Id { get; }
        object Resolve(Type serviceType, string serviceName, params object[] args);
        T Resolve<T>(string serviceName, params object[] args) where T : class;
        object Resolve(Type serviceType, params object[] args);
    }

    /// <summary>
    /// A container that also hands out the container of a given provider id.
    /// </summary>
    public interface IIocContainerBuilder : IIocContainer
    {
        IIocContainer this[Guid id] { get; }
    }

    public interface IIocDependency<T> where T : class
    {
    }

    /// <summary>
    /// Implemented by a module that registers its services in a container.
    /// </summary>
    public interface IIocModuleRegistration
    {
        void Register(IIocContainerBuilder builder);
    }

    /// <summary>
    /// Generic forms of the container calls; type arguments come as implementation, then service.
    /// </summary>
    public static class IocContainerExtentions
    {
        public static T Resolve<T>(this IIocContainer container) where T : class
        {
            return (T)container.Resolve(typeof(T));
        }

        public static void Register<TComponent, TService>(this IIocContainerBuilder builder) where TComponent : TService
        {
            builder.Register(typeof(TComponent), typeof(TService));
        }

        public static void RegisterSingletone<TComponent, TService>(this IIocContainerBuilder builder) where TComponent : TService
        {
            builder.RegisterSingletone(typeof(TComponent), typeof(TService));
        }
    }
}
