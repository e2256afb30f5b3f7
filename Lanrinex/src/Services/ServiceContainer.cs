/*
 * Maps each type to one lazily created instance. Register stores a factory, and the first Resolve
 * of that type runs it, then returns that same object.
 */
using System;
using System.Collections.Generic;

namespace Lanrinex.Services
{
    public static class ServiceContainer
    {
        static readonly Dictionary<Type, Lazy<object>> services = new Dictionary<Type, Lazy<object>>();

        public static void Register<T>(Func<T> function)
        {
            // Registering a type again replaces its earlier factory and any instance already
            // built.
            services[typeof(T)] = new Lazy<object>(() => function());
        }

        public static T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public static object Resolve(Type type)
        {
            if (services.TryGetValue(type, out Lazy<object> service))
            {
                return service.Value;
            }

            throw new KeyNotFoundException($"Service not found for type '{type}'");
        }
    }
}
