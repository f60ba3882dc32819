using System;
using System.Collections.Generic;

namespace NewtonCradle
{
    /// <summary>
    /// The services that the app hands to its ContentManager, such as the graphics device service.
    /// </summary>
    public class AppServiceProvider : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type serviceType, object service)
        {
            services.Add(serviceType, service);
        }

        public object GetService(Type serviceType)
        {
            object service;
            services.TryGetValue(serviceType, out service);
            return service;
        }
    }
}
