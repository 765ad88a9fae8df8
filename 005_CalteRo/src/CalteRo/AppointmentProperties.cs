using System;
using System.Collections.Generic;
using System.Linq;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using SyreTor.Reflection;
using ItemSchema = Microsoft.Exchange.WebServices.Data.ItemSchema;
using static ExchangeWebServicesAbstractions.Helpers.ExtendedProperties;

namespace CalteRo
{
    /// <summary>
    /// Provides additional appointment related property sets for use with EWS calls.
    /// </summary>
    public static class AppointmentProperties
    {
        /// <summary>
        /// Filled once in the static constructor with an entry for every defined ExchangeVersion. A
        /// value outside the enum has no entry and throws KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<ExchangeVersion, HashSet<PropertyDefinitionBase>> supportedProperties = new Dictionary<ExchangeVersion, HashSet<PropertyDefinitionBase>>();
        static readonly Dictionary<ExchangeVersion, HashSet<PropertyDefinitionBase>> firstClassProperties = new Dictionary<ExchangeVersion, HashSet<PropertyDefinitionBase>>();

        /// <summary>
        /// Schema properties treated as not first-class, in addition to those flagged
        /// MustBeExplicitlyLoaded. They never enter firstClassProperties.
        /// </summary>
        static readonly HashSet<PropertyDefinitionBase> _nonFirstClassProperties = new HashSet<PropertyDefinitionBase>
        {
            // Undocumented:
            AppointmentSchema.StartTimeZone,
            AppointmentSchema.EndTimeZone,
            AppointmentSchema.AdjacentMeetings,
            AppointmentSchema.AdjacentMeetingCount,
            AppointmentSchema.AppointmentReplyTime,
            AppointmentSchema.ConflictingMeetings,
            AppointmentSchema.ConflictingMeetingCount,
            AppointmentSchema.EnhancedLocation,
            AppointmentSchema.IconIndex,
            AppointmentSchema.IsOnlineMeeting,
            AppointmentSchema.OriginalStart,
            AppointmentSchema.StoreEntryId,
            AppointmentSchema.ArchiveTag,
            AppointmentSchema.InReplyTo,
            AppointmentSchema.InternetMessageHeaders,
            AppointmentSchema.JoinOnlineMeetingUrl,
            AppointmentSchema.MeetingWorkspaceUrl,
            AppointmentSchema.NetShowUrl,
            AppointmentSchema.OnlineMeetingSettings,
            AppointmentSchema.PolicyTag,
            AppointmentSchema.Preview,
            AppointmentSchema.RetentionDate,
            AppointmentSchema.When
        };

        /// <summary>
        /// Removed from the first-class properties of Single appointments by
        /// GetFirstClassPropertiesForType.
        /// </summary>
        static readonly IEnumerable<PropertyDefinitionBase> _recurrenceProperties = new List<PropertyDefinitionBase>
        {
            AppointmentSchema.Recurrence,
            AppointmentSchema.FirstOccurrence,
            AppointmentSchema.LastOccurrence,
            AppointmentSchema.ModifiedOccurrences,
            AppointmentSchema.DeletedOccurrences
        };

        /// <summary>
        /// Only the item id information should be returned.
        /// </summary>
        public static readonly PropertySet IdOnlyProperties = new PropertySet(BasePropertySet.IdOnly).AsReadOnly();

        /// <summary>
        /// The first class properties of an appointment are those properties that are updated
        /// when managed API 1.1 SP1 or later makes requests to Exchange Server 2010 SP1 or later.
        /// </summary>
        public static readonly PropertySet FirstClassProperties = new PropertySet(BasePropertySet.FirstClassProperties).AsReadOnly();

        /// <summary>
        /// First-class properties plus the start time zone and the clean global object id.
        /// </summary>
        public static readonly PropertySet DefaultProperties = new PropertySet(BasePropertySet.FirstClassProperties)
        {
            AppointmentSchema.StartTimeZone,
            PidLidCleanGlobalObjectId
        }.AsReadOnly();

        /// <summary>
        /// A PropertySet containing the default properties for Appointment along with some additional ones.
        /// This avoids requiring additional GetItem roundtrips on appointments when e.g. querying a users location(s) and attendees.
        /// </summary>
        public static readonly PropertySet ExtendedProperties = new PropertySet(BasePropertySet.FirstClassProperties, DefaultProperties)
        {
            AppointmentSchema.OptionalAttendees,
            AppointmentSchema.RequiredAttendees,
            AppointmentSchema.Resources,
            Locations,
            AppointmentSchema.EnhancedLocation
        }.AsReadOnly();

        /// <summary>
        /// A PropertySet containing the default extended properties for Appointment and additional recurring properties.
        /// </summary>
        public static readonly PropertySet RecurringProperties = new PropertySet(BasePropertySet.FirstClassProperties, ExtendedProperties)
        {
            AppointmentSchema.Recurrence,
            AppointmentSchema.ModifiedOccurrences,
            AppointmentSchema.DeletedOccurrences,
            AppointmentSchema.FirstOccurrence,
            AppointmentSchema.LastOccurrence
        }.AsReadOnly();

        /// <summary>
        /// Static field initializers run before this body in textual order, so
        /// _nonFirstClassProperties and _recurrenceProperties are already set when
        /// IsFirstClassProperty is called.
        /// </summary>
        static AppointmentProperties()
        {
            var fields = ReflectionHelper.GetPublicStaticFields(typeof(AppointmentSchema), true);

            // Every version gets an entry, even one that ends up with no properties.
            var versions = ((ExchangeVersion[])Enum.GetValues(typeof(ExchangeVersion))).ToList();
            foreach (var version in versions)
            {
                supportedProperties[version] = new HashSet<PropertyDefinitionBase>();
                firstClassProperties[version] = new HashSet<PropertyDefinitionBase>();
            }

            foreach (var field in fields)
            {
                // The argument is ignored for static fields. Fields that are not property
                // definitions are skipped.
                if (field.GetValue(typeof(AppointmentSchema)) is PropertyDefinitionBase val)
                {
                    // A property is added to its own version and every later one, which relies on
                    // the enum values rising in release order. For example, a property whose
                    // Version is Exchange2010 appears for Exchange2010 and Exchange2010_SP1 but
                    // not for Exchange2007_SP1.
                    foreach (var version in versions.Where(v => (int)v >= (int)val.Version))
                    {
                        supportedProperties[version].Add(val);

                        if (IsFirstClassProperty(val))
                        {
                            firstClassProperties[version].Add(val);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets supported appointment / meeting request related properties for the specified exchange version.
        /// </summary>
        public static IEnumerable<PropertyDefinitionBase> GetSupportedProperties(ExchangeVersion version)
        {
            return supportedProperties[version];
        }

        /// <summary>
        /// Gets all first-class properties of the specified service version.
        /// </summary>
        public static IEnumerable<PropertyDefinitionBase> GetAllFirstClassProperties(ExchangeVersion version)
        {
            return firstClassProperties[version];
        }

        /// <summary>
        /// Gets all first-class properties of the specified service version and appointment type.
        /// </summary>
        public static IEnumerable<PropertyDefinitionBase> GetFirstClassPropertiesForType(ExchangeVersion version, AppointmentType type)
        {
            // Except yields a lazily computed sequence without the recurrence properties, while
            // the other branch returns the cached set itself.
            return type == AppointmentType.Single ?
                firstClassProperties[version].Except(_recurrenceProperties) :
                firstClassProperties[version];
        }

        static bool IsFirstClassProperty(PropertyDefinitionBase property)
        {
            // A property is first-class only if it is neither listed as non-first-class nor
            // flagged as needing explicit loading.
            return !_nonFirstClassProperties.Contains(property) && !property.HasFlag(PropertyDefinitionFlags.MustBeExplicitlyLoaded);
        }
    }
}
