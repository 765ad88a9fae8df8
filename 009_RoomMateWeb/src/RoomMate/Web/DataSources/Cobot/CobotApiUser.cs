/*
 * Deserialized user profile whose space memberships arrive in two lists of the same
 * CobotApiSpaceMembership shape: ordinary memberships and spaces the user administers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RoomMate.Web.DataSources.Cobot
{
    public class CobotApiUser
    {
        public string Email { get; set; }
        public string Id { get; set; }
        public string Picture { get; set; }

        [JsonProperty("mac_addresses")]
        public List<string> MacAddresses { get; set; }
        public List<CobotApiSpaceMembership> Memberships { get; set; }

        [JsonProperty("admin_of")]
        public List<CobotApiSpaceMembership> AdminOf { get; set; }

        /// <summary>
        /// Builds a new list with Memberships first and then AdminOf, treating a missing list as
        /// empty, so the result is never null. A space listed in both appears twice; one membership
        /// plus one admin entry for the same space gives two items.
        /// </summary>
        internal IEnumerable<CobotApiSpaceMembership> GetSpaceMemberships()
        {
            var memberships = new List<CobotApiSpaceMembership>();
            memberships.AddRange(Memberships ?? new List<CobotApiSpaceMembership>());
            memberships.AddRange(AdminOf ?? new List<CobotApiSpaceMembership>());
            return memberships;
        }
    }

    public class CobotApiSpaceMembership
    {
        public string Id { get; set; }
        [JsonProperty("space_subdomain")]
        public string SpaceSubdomain { get; set; }
        [JsonProperty("space_name")]
        public string SpaceName { get; set; }
        [JsonProperty("space_link")]
        public string SpaceLink { get; set; }
        public string Link { get; set; }
        public string Name { get; set; }
    }
}
