/*
 * Builds a PersonaPostalAddress that holds only a location source and URI. It calls the public
 * constructor and then uses reflection to null out private coordinate fields. The field lookups
 * run once, when the type is first used, and every call reuses them.
 */
using System;
using System.Reflection;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions.Helpers
{
    public static class ManagedEwsTypeActivator
    {
        /// <summary>
        /// GetField returns null when no non-public instance field has this name, and SetValue
        /// below would then throw NullReferenceException. The same holds for the four lookups that
        /// follow.
        /// </summary>
        private static readonly FieldInfo PersonaPostalAddressLatitudeField =
            typeof (PersonaPostalAddress).GetField("latitude", BindingFlags.NonPublic | BindingFlags.Instance);

        private static readonly FieldInfo PersonaPostalAddressLongitudeField =
            typeof(PersonaPostalAddress).GetField("longitude", BindingFlags.NonPublic | BindingFlags.Instance);

        private static readonly FieldInfo PersonaPostalAddressAccuracyField =
            typeof (PersonaPostalAddress).GetField("accuracy", BindingFlags.NonPublic | BindingFlags.Instance);

        private static readonly FieldInfo PersonaPostalAddressAltitudeField =
            typeof (PersonaPostalAddress).GetField("altitude", BindingFlags.NonPublic | BindingFlags.Instance);

        private static readonly FieldInfo PersonaPostalAddressAltitudeAccuracyField =
            typeof (PersonaPostalAddress).GetField("altitudeAccuracy", BindingFlags.NonPublic | BindingFlags.Instance);

        public static PersonaPostalAddress CreatePersonaPostalAddress(LocationSource locationSource, string locationUri)
        {
            if (locationUri == null)
                throw new ArgumentNullException("locationUri");

            // The constructor needs numeric coordinates, so zeros are passed here. The reflection
            // calls below then replace the five coordinate values with null.
            var personaPostalAddress = new PersonaPostalAddress(null, null, null, null, null, null, locationSource, locationUri,
                                                               null, 0, 0, 0, 0, 0);

            PersonaPostalAddressLatitudeField.SetValue(personaPostalAddress, null);
            PersonaPostalAddressLongitudeField.SetValue(personaPostalAddress, null);
            PersonaPostalAddressAccuracyField.SetValue(personaPostalAddress, null);
            PersonaPostalAddressAltitudeField.SetValue(personaPostalAddress, null);
            PersonaPostalAddressAltitudeAccuracyField.SetValue(personaPostalAddress, null);

            return personaPostalAddress;
        }
    }
}
