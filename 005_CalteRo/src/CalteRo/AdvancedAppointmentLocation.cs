/*
 * Models one entry of a JSON array of appointment locations and parses such arrays. Every string
 * property starts as an empty string, while LocationSource stays nullable. ParseJson turns any
 * deserialization failure into a FormatException that carries the rejected text, so callers only
 * need to handle one exception type for bad input.
 */
namespace CalteRo
{
    using System;

    using Newtonsoft.Json;

    using Tallerel.Serialization;

    public class AdvancedAppointmentLocation
    {
        public string DisplayName { get; set; }
        public string LocationAnnotation { get; set; }

        /// <summary>
        /// Left out of serialized JSON when null, so entries without a source produce no
        /// LocationSource field at all.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? LocationSource { get; set; }

        public string LocationUri { get; set; }
        public string LocationStreet { get; set; }
        public string LocationCity { get; set; }
        public string LocationState { get; set; }
        public string LocationCountry { get; set; }
        public string LocationPostalCode { get; set; }
        public string LocationFullAddress { get; set; }

        public AdvancedAppointmentLocation()
        {
            DisplayName = string.Empty;
            LocationAnnotation = string.Empty;
            LocationUri = string.Empty;
            LocationStreet = string.Empty;
            LocationCity = string.Empty;
            LocationState = string.Empty;
            LocationCountry = string.Empty;
            LocationPostalCode = string.Empty;
            LocationFullAddress = string.Empty;
        }

        /// <summary>
        /// A null argument throws ArgumentNullException before any parsing; malformed or mismatched
        /// JSON becomes FormatException, with the original exception kept as the inner exception.
        /// </summary>
        public static AdvancedAppointmentLocation[] ParseJson(string value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            try
            {
                return Serializer.JsonDeserialize<AdvancedAppointmentLocation[]>(value);
            }
            catch (Exception e)
            {
                throw new FormatException(value + " is not recognized as the correct format", e);
            }
        }
    }
}
