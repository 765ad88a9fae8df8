/*
 * Turns an HTTP response from the calendar resource feed into GoogleAppsResource objects plus the
 * link to the next page. Callers use Resources and request NextUri again while HasMoreResults is
 * true. UpdateRoomDescription copies a resource's name, description and email into a
 * RoomDescription.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using RoomMate.Web.Domain;

namespace RoomMate.Web.DataSources.GoogleApps
{
    // A calendar resource (room) of the Google Apps domain
    public class GoogleAppsResource
    {
        /// <summary>
        /// Atom qualifies the entry and link elements, and Apps qualifies the property elements
        /// that carry each field.
        /// </summary>
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace Apps = "http://schemas.google.com/apps/2006";

        public string Id { get; set; }
        public string CommonName { get; set; }
        public string Description { get; set; }
        public string Email { get; set; }
        public string ResourceType { get; set; }

        public void UpdateRoomDescription(RoomDescription description)
        {
            description.NameInDataSource = CommonName;
            description.Description = Description;
            description.Address = Email;
        }

        // Reads a page of the legacy GDATA calendar resource feed (or a single entry)
        public static async Task<ResourceFeed> FromResponse(HttpResponseMessage response)
        {
            var root = XDocument.Parse(await response.Content.ReadAsStringAsync()).Root;
            // A single-entry response has an entry as its root, while a feed page has entries as
            // children; both become one sequence.
            var entries = root.Name == Atom + "entry" ? new[] { root } : root.Elements(Atom + "entry");
            // NextUri comes from the link whose rel is next. On the last page there is no such
            // link and NextUri stays null. ToList runs the selection here.
            return new ResourceFeed
            {
                Resources = entries.Select(e => new GoogleAppsResource
                {
                    Id = Property(e, "resourceId"),
                    CommonName = Property(e, "resourceCommonName"),
                    Description = Property(e, "resourceDescription"),
                    Email = Property(e, "resourceEmail"),
                    ResourceType = Property(e, "resourceType")
                }).ToList(),
                NextUri = (string)root.Elements(Atom + "link").FirstOrDefault(l => (string)l.Attribute("rel") == "next")?.Attribute("href")
            };
        }

        private static string Property(XElement entry, string name)
        {
            // Returns the value attribute of the first property whose name matches, or null when
            // the entry has no such property.
            return (string)entry.Elements(Apps + "property").FirstOrDefault(p => (string)p.Attribute("name") == name)?.Attribute("value");
        }

        public class ResourceFeed
        {
            public List<GoogleAppsResource> Resources { get; set; }
            public string NextUri { get; set; }
            public bool HasMoreResults => NextUri != null;
        }
    }
}
