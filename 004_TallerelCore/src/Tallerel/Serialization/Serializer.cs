/*
 * Turns objects into JSON with Json.NET or into indented XML text with XmlSerializer, and hands
 * out XML reader and writer settings for other callers.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Tallerel.Serialization
{
    public static class Serializer
    {
        /// <summary>
        /// A new settings object is built on each read, so a caller may change it without affecting
        /// others; DTDs are refused and no resolver loads outside resources.
        /// </summary>
        public static XmlReaderSettings DefaultXmlReaderSettings => new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null,
            IgnoreComments = true,
            IgnoreWhitespace = true
        };

        public static XmlWriterSettings DefaultXmlWriterSettings => new XmlWriterSettings
        {
            Encoding = new UTF8Encoding(false),
            Indent = true
        };

        public static T JsonDeserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);

        public static string JsonSerialize(object value) => JsonConvert.SerializeObject(value);

        public static string ToJson(this object value) => JsonSerialize(value);

        /// <summary>
        /// A null value throws at GetType before anything is written.
        /// </summary>
        public static string SerializeToFormattedXml(object value)
        {
            using (var stream = new MemoryStream())
            {
                // The writer is disposed before ToArray so its buffered output reaches the stream;
                // reading the stream while the writer is still open could give cut-off XML.
                using (var writer = XmlWriter.Create(stream, DefaultXmlWriterSettings))
                    new XmlSerializer(value.GetType()).Serialize(writer, value);
                // The writer's UTF8Encoding(false) writes no byte order mark, so the string starts
                // directly with the XML declaration.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
