/*
 * Converts objects to XElement trees and back by reflection over public, non-indexer instance
 * properties. Simple values become element text and collections become one child per item. Other
 * objects become one child per property, or an attribute where FromXmlAttribute gives a name.
 * ToXmlString and FromXmlString use invariant and XML formats, so files read back the same under
 * any culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Tallerel.Persistence.Xml
{
    internal static class XmlObjectMapper
    {
        public static XElement ToElement(string name, object value, string itemName = null)
        {
            var element = new XElement(name);
            // value must be non-null, since GetType is called on it; the branches below drop null
            // items and null properties before recursing. Strings count as simple, so they are
            // caught here before the IEnumerable test would split them into characters.
            if (IsSimple(value.GetType()))
            {
                element.Value = ToXmlString(value);
            }
            else if (value is IEnumerable items)
            {
                // Each non-null item becomes a child named by XmlArrayItem if one is given,
                // otherwise by the item's runtime type name, e.g. Order for an Order item.
                foreach (var item in items.Cast<object>().Where(x => x != null))
                    element.Add(ToElement(itemName ?? item.GetType().Name, item));
            }
            else
            {
                // Only readable properties are written, while FromElement sets only writable ones.
                // A get-only property is therefore stored but not read back.
                foreach (var property in GetProperties(value.GetType()).Where(x => x.CanRead))
                {
                    var propertyValue = property.GetValue(value, null);
                    var fromXmlAttribute = property.GetCustomAttribute<FromXmlAttribute>();
                    if (propertyValue == null)
                        continue;
                    if (fromXmlAttribute != null)
                        element.SetAttributeValue(fromXmlAttribute.Name, ToXmlString(propertyValue));
                    else
                        element.Add(ToElement(GetElementName(property), propertyValue, property.GetCustomAttribute<XmlArrayItemAttribute>()?.ElementName));
                }
            }

            return element;
        }

        public static object FromElement(XElement element, Type type)
        {
            if (IsSimple(type))
                return FromXmlString(element.Value, type);

            // Arrays use their element type and generic enumerables use their first type argument.
            // The items are first gathered into a List of that type.
            var itemType = type.IsArray ? type.GetElementType() : type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type) ? type.GetGenericArguments()[0] : null;
            if (itemType != null)
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                foreach (var child in element.Elements())
                    list.Add(FromElement(child, itemType));
                // A non-array collection is returned as the List itself, so the target property's
                // type must accept a List of the item type.
                if (!type.IsArray)
                    return list;
                var array = Array.CreateInstance(itemType, list.Count);
                list.CopyTo(array, 0);
                return array;
            }

            // true allows a non-public parameterless constructor. Properties missing from the XML
            // keep whatever that constructor sets.
            var instance = Activator.CreateInstance(type, true);
            foreach (var property in GetProperties(type).Where(x => x.CanWrite))
            {
                var fromXmlAttribute = property.GetCustomAttribute<FromXmlAttribute>();
                if (fromXmlAttribute != null)
                {
                    var attribute = element.Attribute(fromXmlAttribute.Name);
                    if (attribute != null)
                        property.SetValue(instance, FromXmlString(attribute.Value, property.PropertyType), null);
                    continue;
                }

                var child = element.Element(GetElementName(property));
                if (child != null)
                    property.SetValue(instance, FromElement(child, property.PropertyType), null);
            }

            return instance;
        }

        private static IEnumerable<PropertyInfo> GetProperties(Type type) => type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(x => x.GetIndexParameters().Length == 0);

        /// <summary>
        /// XmlArray's name overrides the property name for both writing and reading, so the two
        /// directions agree.
        /// </summary>
        private static string GetElementName(PropertyInfo property) => property.GetCustomAttribute<XmlArrayAttribute>()?.ElementName ?? property.Name;

        private static bool IsSimple(Type type)
        {
            // Nullable<T> is unwrapped, so int? is treated like int.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);
        }

        private static string ToXmlString(object value)
        {
            // Case order matters because DateTime and DateTimeOffset are IFormattable too and
            // would otherwise take the generic branch. Numbers and enums use invariant
            // IFormattable output, e.g. 1.5m is always "1.5" and an enum is stored by member name.
            switch (value)
            {
                case DateTime dateTime:
                    return XmlConvert.ToString(dateTime, XmlDateTimeSerializationMode.RoundtripKind);
                case bool boolean:
                    return XmlConvert.ToString(boolean);
                case DateTimeOffset dateTimeOffset:
                    return dateTimeOffset.ToString("o", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        private static object FromXmlString(string value, Type type)
        {
            // Strings come back exactly as stored, empty included; for every other type, empty
            // text means null.
            if (type == typeof(string))
                return value;
            if (value.Length == 0)
                return null;

            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return Enum.Parse(type, value);
            if (type == typeof(DateTime))
                return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
            // Lowercasing lets "True" and "TRUE" parse, since XmlConvert accepts only lowercase
            // true/false or 1/0.
            if (type == typeof(bool))
                return XmlConvert.ToBoolean(value.ToLowerInvariant());
            if (type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid))
                return System.ComponentModel.TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
            // The remaining simple types, such as numbers, decimal and char, are parsed with the
            // invariant culture, e.g. "42" becomes 42 for int.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
