/*
 * Holds shared extended property definitions that can be added to property sets or passed to
 * SetExtendedProperty and RemoveExtendedProperty.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions.Helpers
{
    public static class ExtendedProperties
    {
        private static readonly Guid PsetidMeeting = new Guid("6ED8DA90-450B-101B-98DA-00AA003F1305");
        private static readonly Guid PsetidAppointment = new Guid("00062002-0000-0000-C000-000000000046");

        /// <summary>
        /// Three ways of naming a property appear: a property set GUID with a numeric id, a bare
        /// property tag with no set, and a property set GUID with a string name. Each definition
        /// fixes the MAPI type its value is read as.
        /// </summary>
        public static readonly ExtendedPropertyDefinition PidLidCleanGlobalObjectId = new ExtendedPropertyDefinition(PsetidMeeting, 0x23, MapiPropertyType.Binary);
        public static readonly ExtendedPropertyDefinition PidLidFExceptionalAttendees = new ExtendedPropertyDefinition(PsetidAppointment, 0x822B, MapiPropertyType.Boolean);
        public static readonly ExtendedPropertyDefinition PidTagCreationTime = new ExtendedPropertyDefinition(0x3007, MapiPropertyType.SystemTime);
        public static readonly ExtendedPropertyDefinition Locations = new ExtendedPropertyDefinition(PsetidAppointment, "Locations", MapiPropertyType.String);
    }
}
