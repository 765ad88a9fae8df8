/*
 * Holds the XSDs of the room data files as strings and hands them out as XmlSchemaSet objects,
 * keyed by target namespace. A caller passes a document's namespace and gets a new set to validate
 * the document against.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace RoomMate.Web.DataSources.Xml
{
    // The XSDs of the room data files, by target namespace
    public static class Schemas
    {
        /// <summary>
        /// An Events root holds any number of Event elements. Each has ID, Start and End as
        /// xs:dateTime, Subject, an Organizer with one Person, and optional Participants. Because
        /// elementFormDefault is qualified, child elements must be in the target namespace too.
        /// </summary>
        private const string Display10 = @"<?xml version=""1.0"" encoding=""utf-8""?>
<xs:schema targetNamespace=""http://www.tallerel.com/Schemas/Display/1.0"" xmlns=""http://www.tallerel.com/Schemas/Display/1.0""
           xmlns:xs=""http://www.w3.org/2001/XMLSchema"" elementFormDefault=""qualified"">
  <xs:complexType name=""PersonList"">
    <xs:sequence>
      <xs:element name=""Person"" type=""xs:string"" minOccurs=""0"" maxOccurs=""unbounded"" />
    </xs:sequence>
  </xs:complexType>
  <xs:element name=""Event"">
    <xs:complexType>
      <xs:sequence>
        <xs:element name=""ID"" type=""xs:string"" />
        <xs:element name=""Start"" type=""xs:dateTime"" />
        <xs:element name=""End"" type=""xs:dateTime"" />
        <xs:element name=""Subject"" type=""xs:string"" />
        <xs:element name=""Organizer"">
          <xs:complexType>
            <xs:sequence>
              <xs:element name=""Person"" type=""xs:string"" />
            </xs:sequence>
          </xs:complexType>
        </xs:element>
        <xs:element name=""Participants"" type=""PersonList"" minOccurs=""0"" />
      </xs:sequence>
    </xs:complexType>
  </xs:element>
  <xs:element name=""Events"">
    <xs:complexType>
      <xs:sequence>
        <xs:element ref=""Event"" minOccurs=""0"" maxOccurs=""unbounded"" />
      </xs:sequence>
    </xs:complexType>
  </xs:element>
</xs:schema>";

        /// <summary>
        /// The only namespace known; another schema version needs its own entry here.
        /// </summary>
        private static readonly Dictionary<string, string> NamespaceSchemas = new Dictionary<string, string>
        {
            { "http://www.tallerel.com/Schemas/Display/1.0", Display10 }
        };

        public static XmlSchemaSet LoadNamespaceSchema(string namespaceUri)
        {
            // A null namespace is looked up as the empty string, because the dictionary rejects a
            // null key, and it ends in the same XmlSchemaException as an unknown one.
            if (!NamespaceSchemas.TryGetValue(namespaceUri ?? "", out var xsd))
            {
                throw new XmlSchemaException("No schema is known for the namespace '" + namespaceUri + "'.");
            }
            // Each call builds a new set, so a caller may add to it or compile it alone.
            var schemaSet = new XmlSchemaSet();
            using (var reader = XmlReader.Create(new StringReader(xsd)))
            {
                schemaSet.Add(namespaceUri, reader);
            }
            return schemaSet;
        }
    }
}
