/*
 * Keeps one ResourceManager per resource class name, shared by all instances, and asks it for the
 * key in the given culture.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Tallerel.Localization
{
    // Reads texts through the ResourceManager of a strongly typed resource class, named by its assembly qualified name.
    public class DefaultLocalizationResourceProvider
    {
        private static readonly ConcurrentDictionary<string, ResourceManager> ResourceManagers = new ConcurrentDictionary<string, ResourceManager>();

        public string GetString(string resourceClassName, string key, CultureInfo culture)
        {
            // GetOrAdd may run the factory more than once when threads race, but only one manager
            // is kept per name.
            return ResourceManagers.GetOrAdd(resourceClassName, CreateResourceManager).GetString(key, culture);
        }

        private static ResourceManager CreateResourceManager(string resourceClassName)
        {
            // Throws when the name does not resolve to a type.
            Type type = Type.GetType(resourceClassName, true);
            PropertyInfo property = type.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            // Uses the class's own static ResourceManager property, public or not, and otherwise
            // builds one from the type.
            return property != null ? (ResourceManager)property.GetValue(null) : new ResourceManager(type);
        }
    }
}
