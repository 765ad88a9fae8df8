/*
 * Reads a chain of properties such as Customer.Address.City, each from the previous result, and
 * yields null instead of throwing when a link is null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SyreTor.Reflection
{
    public class Accessor
    {
        private readonly IReadOnlyList<PropertyInfo> _properties;

        public Accessor(IReadOnlyList<PropertyInfo> properties)
        {
            _properties = properties;
        }

        public string Name => string.Join(".", _properties.Select(x => x.Name));

        /// <summary>
        /// An empty list makes this throw, but lists built by ReflectionHelper.GetAccessor always
        /// hold at least one property.
        /// </summary>
        public PropertyInfo InnerProperty => _properties[_properties.Count - 1];

        public object GetValue(object target)
        {
            foreach (var property in _properties)
            {
                if (target == null)
                    return null;
                target = property.GetValue(target, null);
            }

            return target;
        }
    }
}
