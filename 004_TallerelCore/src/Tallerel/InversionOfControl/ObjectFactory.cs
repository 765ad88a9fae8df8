using System;
using StructureMap;

namespace Tallerel.InversionOfControl
{
    // StructureMap 4 dropped its static ObjectFactory: this holds the application's one container in its place
    public static class ObjectFactory
    {
        /// <summary>
        /// One container for the whole application domain, created on first use of this class.
        /// </summary>
        public static IContainer Container { get; } = new Container();

        /// <summary>
        /// Each call adds to the same container's configuration.
        /// </summary>
        public static void Initialize(Action<ConfigurationExpression> configure) => Container.Configure(configure);
    }
}
