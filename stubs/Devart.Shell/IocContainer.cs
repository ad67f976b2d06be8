// Stand-in for the maker's IoC container (Devart.IoC): services registered by type, transient or
// singleton, built through constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Devart.IoC
{
    public enum IocLifestyle
    {
        Transient,
        Singleton
    }

    public class IocContainer : IDisposable
    {
        class Registration
        {
            public Type Component;
            public IocLifestyle Lifestyle;
            public object Instance;
            public bool Owned;
        }

        readonly Dictionary<Type, Registration> registrations = new Dictionary<Type, Registration>();

        public void Add(Type service, Type component)
        {
            Add(service, component, IocLifestyle.Transient);
        }

        public void Add(Type service, Type component, IocLifestyle lifestyle)
        {
            lock (registrations)
                registrations[service] = new Registration { Component = component, Lifestyle = lifestyle };
        }

        /// <summary>
        /// Registers an existing instance; the container hands it out but does not dispose it.
        /// </summary>
        public void Add(Type service, object instance)
        {
            lock (registrations)
                registrations[service] = new Registration { Component = instance.GetType(), Lifestyle = IocLifestyle.Singleton, Instance = instance };
        }

        public bool CanResolve(Type service)
        {
            lock (registrations)
                return registrations.ContainsKey(service);
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type service)
        {
            lock (registrations)
            {
                Registration registration;
                if (!registrations.TryGetValue(service, out registration))
                    throw new InvalidOperationException(string.Format("Service {0} is not registered.", service.FullName));
                if (registration.Lifestyle == IocLifestyle.Transient)
                    return Create(registration.Component);
                if (registration.Instance == null)
                {
                    registration.Instance = Create(registration.Component);
                    registration.Owned = true;
                }
                return registration.Instance;
            }
        }

        /// <summary>
        /// Uses the public constructor with the most parameters and resolves each parameter by its type.
        /// </summary>
        object Create(Type component)
        {
            ConstructorInfo constructor = component.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length).First();
            object[] arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e)
            {
                throw new InvalidOperationException(string.Format("{0} could not be created: {1}", component.FullName, e.InnerException.Message), e.InnerException);
            }
        }

        public void Dispose()
        {
            List<Registration> created;
            lock (registrations)
            {
                created = registrations.Values.Where(r => r.Owned).ToList();
                registrations.Clear();
            }
            foreach (IDisposable instance in created.Select(r => r.Instance).OfType<IDisposable>())
                instance.Dispose();
        }
    }
}
