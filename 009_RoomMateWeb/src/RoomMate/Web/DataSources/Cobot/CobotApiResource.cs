/*
 * Deserialized resource record whose one behaviour is copying its identity and text into a domain
 * RoomDescription.
 */
using Newtonsoft.Json;
using RoomMate.Web.Domain;

namespace RoomMate.Web.DataSources.Cobot
{
    public class CobotApiResource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Capacity { get; set; }
        public string Timespans { get; set; }

        [JsonProperty("price_per_hour")]
        public decimal PricePerHour { get; set; }
        public string Currency { get; set; }

        [JsonProperty("cancellation_period")]
        public int CancellationPeriod { get; set; }
        public bool Hidden { get; set; }

        [JsonProperty("booking_url")]
        public string BookingUrl { get; set; }

        /// <summary>
        /// Writes into the given description in place. Address gets the resource Id,
        /// NameInDataSource gets Name, and Description gets Description. Every other field of the
        /// description keeps its value.
        /// </summary>
        internal void UpdateRoomDescription(RoomDescription description)
        {
            description.Address = Id;
            description.NameInDataSource = Name;
            description.Description = Description;
        }
    }
}
