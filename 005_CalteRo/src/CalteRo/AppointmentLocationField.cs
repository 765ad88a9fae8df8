/*
 * Reads and writes an appointment's list of locations across three storage forms. Get tries, in
 * order, the Locations extended property parsed as JSON, then EnhancedLocation when its postal
 * address has a Uri, then the plain Location string split on semicolons, and returns on the first
 * source that applies. Update writes the list back as the JSON extended property on Exchange
 * Online, as EnhancedLocation for exactly one location on Exchange 2013 or later, and otherwise as
 * a semicolon-joined Location string that keeps only display names.
 */
namespace CalteRo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ExchangeWebServicesAbstractions;
    using ExchangeWebServicesAbstractions.Helpers;

    using Microsoft.Exchange.WebServices.Data;

    using Tallerel;
    using Tallerel.Serialization;

    public class AppointmentLocationField
    {
        public List<AppointmentLocationDetails> Locations { get; } = new List<AppointmentLocationDetails>();

        public static AppointmentLocationField Get(AppointmentBase appointment)
        {
            if (appointment == null) { throw new ArgumentNullException(nameof(appointment)); }

            var instance = new AppointmentLocationField();

            AdvancedAppointmentLocation[] locationInfo;
            if (TryGetAdvancedAppointmentLocations(appointment, out locationInfo))
            {
                // The JSON entry's LocationUri becomes EmailAddress; annotation and postal address
                // fields are not carried over.
                instance.Locations.AddRange(locationInfo.Select(x => new AppointmentLocationDetails { DisplayName = x.DisplayName, EmailAddress = x.LocationUri }));
                return instance;
            }

            EnhancedLocation enhancedLocation;
            // Reached when the extended property is missing or fails to parse; a parse failure has
            // already been logged, not thrown.
            if (appointment.TryGetProperty(AppointmentSchema.EnhancedLocation, out enhancedLocation)
                && enhancedLocation != null
                && enhancedLocation.PersonaPostalAddress.Uri != null)
            {
                instance.Locations.Add(new AppointmentLocationDetails { DisplayName = enhancedLocation.DisplayName, EmailAddress = enhancedLocation.PersonaPostalAddress.Uri });
                return instance;
            }

            string locationDisplayName;
            if (appointment.TryGetProperty(AppointmentSchema.Location, out locationDisplayName))
            {
                // A present but null Location yields one entry with an empty display name; "Room
                // A; Room B" becomes two entries, "Room A" and "Room B". A missing Location leaves
                // the list empty.
                locationDisplayName = locationDisplayName ?? string.Empty;
                instance.Locations.AddRange(locationDisplayName.Split(';').Select(x => new AppointmentLocationDetails { DisplayName = x.Trim() }));
            }

            return instance;
        }

        public void Update(AppointmentBase appointment)
        {
            if (appointment == null) { throw new ArgumentNullException(nameof(appointment)); }

            if (appointment.Service.IsExchangeOnline())
            {
                // Every entry is marked as a resource location, with LocationSource stored as its
                // integer value in the JSON.
                var locations = Locations.Select(x => new AdvancedAppointmentLocation
                {
                    LocationSource = (int)LocationSource.Resource,
                    DisplayName = x.DisplayName,
                    LocationUri = x.EmailAddress
                });

                appointment.SetExtendedProperty(ExtendedProperties.Locations, locations.ToJson());
            }
            else
            {
                // EnhancedLocation takes a single location, so zero or several entries, or an
                // older requested server version, fall through to the plain string.
                if (Locations.Count == 1 && appointment.Service.RequestedServerVersion >= ExchangeVersion.Exchange2013)
                {
                    var location = Locations.Single();
                    appointment.EnhancedLocation = new EnhancedLocation(location.DisplayName, string.Empty, ManagedEwsTypeActivator.CreatePersonaPostalAddress(LocationSource.Resource, location.EmailAddress));
                }
                else
                {
                    // Email addresses are dropped here; "Room A" and "Room B" become "Room A; Room
                    // B", and an empty list writes an empty string.
                    appointment.Location = string.Join("; ", Locations.Select(x => x.DisplayName));
                }
            }
        }

        /// <summary>
        /// Returns true only when the extended property exists and parses; a parse error is logged
        /// and reported as false so Get can fall back to the other sources.
        /// </summary>
        private static bool TryGetAdvancedAppointmentLocations(AppointmentBase appointment, out AdvancedAppointmentLocation[] locations)
        {
            string rawValue;
            if (appointment.TryGetProperty(ExtendedProperties.Locations, out rawValue))
            {
                try
                {
                    locations = AdvancedAppointmentLocation.ParseJson(rawValue);
                    return true;
                }
                catch (Exception e)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_78, "Unable to parse value of ExtendedProperty.Locations", e);
                }
            }

            locations = null;
            return false;
        }
    }
}
