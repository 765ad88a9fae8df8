/*
 * Plain data shapes that Newtonsoft.Json fills from a booking payload. Snake_case keys are mapped
 * with JsonProperty, and the other properties rely on the serializer's default name matching. A
 * booking nests its membership (CobotApiMembership) and its resource (CobotApiResource).
 */
using Newtonsoft.Json;

namespace RoomMate.Web.DataSources.Cobot
{
    public class CobotApiBooking
    {
        public string Id { get; set; }
        /// <summary>
        /// From and To are kept as raw strings, and no date parsing happens in these types.
        /// </summary>
        public string From { get; set; }
        public string To { get; set; }
        public string Title { get; set; }

        [JsonProperty("resource_name")]
        public string ResourceName { get; set; }
        public decimal Price { get; set; }
        public string Currency { get; set; }

        [JsonProperty("membership_id")]
        public string MembershipId { get; set; }

        [JsonProperty("tax_rate")]
        public decimal TaxRate { get; set; }
        public string Url { get; set; }
        public CobotApiMembership Membership { get; set; }
        public CobotApiResource Resource { get; set; }

        [JsonProperty("can_change")]
        public bool CanChange { get; set; }

        [JsonProperty("cancellation_period")]
        public int CancellationPeriod { get; set; }
    }
    public class CobotApiMembership
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
