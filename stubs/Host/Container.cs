// Stand-in for the host's container: one object that plug-ins are given as registry, locator, builder and service provider.
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Microsoft.Extensions.DependencyInjection;

namespace Finkit.ManicTime.Shared.Ioc
{
    public class HostContainer : IServiceRegistry, IServiceLocator, IObjectBuilder, IServiceProvider, IServiceProviderIsService
    {
        readonly Dictionary<Type, List<object>> instances = new();

        public HostContainer()
        {
            foreach (var type in new[] { typeof(IServiceRegistry), typeof(IServiceLocator), typeof(IObjectBuilder), typeof(IServiceProvider), typeof(IServiceProviderIsService) })
                instances[type] = new List<object> { this };
        }

        public void RegisterInstance<T>(T instance)
        {
            lock (instances)
            {
                if (!instances.TryGetValue(typeof(T), out var list))
                    instances[typeof(T)] = list = new List<object>();
                list.Add(instance);
            }
        }

        public void RegisterInstance<T>() => GetService(typeof(T));

        public T GetInstance<T>() => (T)GetService(typeof(T));

        public IEnumerable<T> GetAll<T>()
        {
            lock (instances)
                return instances.TryGetValue(typeof(T), out var list) ? list.Cast<T>().ToArray() : Array.Empty<T>();
        }

        public T Build<T>() => ActivatorUtilities.CreateInstance<T>(this);

        public object Build(Type type) => ActivatorUtilities.CreateInstance(this, type);

        // A class asked for and not registered is built once and shared from then on.
        public object GetService(Type serviceType)
        {
            lock (instances)
            {
                if (instances.TryGetValue(serviceType, out var list))
                    return list[^1];
                if (!IsBuildable(serviceType))
                    return null;
                var instance = ActivatorUtilities.CreateInstance(this, serviceType);
                instances[serviceType] = new List<object> { instance };
                return instance;
            }
        }

        public bool IsService(Type serviceType)
        {
            lock (instances)
                return instances.ContainsKey(serviceType) || IsBuildable(serviceType);
        }

        static bool IsBuildable(Type type) =>
            type.IsClass && !type.IsAbstract && type != typeof(string) && !type.IsArray && !typeof(Delegate).IsAssignableFrom(type);
    }
}
