using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using StructureMap;

namespace Tallerel.InversionOfControl
{
    /// <summary>
    /// MVC's dependency resolver over the application's one container (<see cref="ObjectFactory.Container"/>, the same
    /// that <see cref="Tallerel.IoC"/> resolves from). Interfaces and abstract types that are not registered resolve to
    /// null, so that MVC falls back to its own defaults.
    /// </summary>
    public abstract class BaseStructureMapDependencyResolver : IDependencyResolver
    {
        protected IContainer Container => ObjectFactory.Container;

        public object GetService(Type serviceType)
        {
            // A null type gives null instead of going to the container.
            if (serviceType == null)
                return null;

            // Concrete types use GetInstance, which StructureMap can build without a registration
            // and which throws on failure. Only interfaces and abstract types may come back null.
            return serviceType.IsAbstract || serviceType.IsInterface
                ? Container.TryGetInstance(serviceType)
                : Container.GetInstance(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            // No registrations gives an empty sequence, not null.
            return Container.GetAllInstances(serviceType).Cast<object>();
        }
    }
}
