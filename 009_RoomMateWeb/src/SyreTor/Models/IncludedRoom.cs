/*
 * Keeps a room's settings for one screen as a list of key/value entries and exposes the wayfinding
 * icon as a property over the entry with the WayfindingIcon key. Reading gives "None" when the
 * list is null or has no such entry. Writing creates the list and the entry when needed, so later
 * reads return the stored value.
 */
using System.Collections.Generic;
using System.Linq;

namespace SyreTor.Models
{
    // A room shown on a reception/area screen, with its per-screen settings (e.g. the wayfinding arrow).
    public class IncludedRoom
    {
        private const string WayfindingIconKey = "WayfindingIcon";

        public int Id { get; set; }
        public List<IncludedRoomConfiguration> Configurations { get; set; }

        public string WayfindingIcon
        {
            get => Configurations?.FirstOrDefault(x => x.Key == WayfindingIconKey)?.Value ?? "None";
            set
            {
                Configurations = Configurations ?? new List<IncludedRoomConfiguration>();
                var configuration = Configurations.FirstOrDefault(x => x.Key == WayfindingIconKey);
                // Only the first entry with the key is read or changed, and a new entry is added
                // only when there is none.
                if (configuration == null) Configurations.Add(configuration = new IncludedRoomConfiguration { Key = WayfindingIconKey });
                configuration.Value = value;
            }
        }
    }

    public class IncludedRoomConfiguration
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
