/*
 * Marks a property that XmlObjectMapper stores as an XML attribute with this name instead of as a
 * child element.
 */
using System;

namespace Tallerel.Persistence.Xml
{
    [AttributeUsage(AttributeTargets.Property)]
    public class FromXmlAttribute : Attribute
    {
        public FromXmlAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
