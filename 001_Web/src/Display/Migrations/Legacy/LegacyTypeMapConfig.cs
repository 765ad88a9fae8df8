/*
 * Builds an AutoMapper instance that turns legacy display records into entity types and copies
 * entities onto existing entities of the same type. Create compiles the maps set up in Config.
 * DateTime values become DateTimeOffset through ToDateTimeOffset, and a legacy raw configuration
 * object is flattened into key/value rows by the nested converter. The entity-to-entity maps
 * ignore keys, tenant links and navigation properties, so mapping onto an existing entity keeps
 * the target's identity and relations.
 */
using System;
using System.Collections.Generic;
using AutoMapper;

namespace Display.Migrations.Legacy
{
    internal static class LegacyTypeMapConfig
    {
        public static IMapper Create()
        {
            // Each call compiles a new configuration and mapper; nothing is cached between calls.
            return new Mapper(new MapperConfiguration(Config));
        }

        private static void Config(IMapperConfigurationExpression config)
        {
            // Applies wherever a DateTime source member meets a DateTimeOffset destination member,
            // including inside the legacy maps below.
            config.CreateMap<DateTime, DateTimeOffset>().ConstructUsing(x => ToDateTimeOffset(x));

            config.CreateMap<LegacyRoomAtDisplay, RoomAtDisplayEntity>()
                .ForMember(x => x.Id, x => x.Ignore());

            // ConvertUsing hands the whole object to the converter, which yields one entity row
            // per non-null property.
            config.CreateMap<LegacyRawConfiguration, List<RawConfigurationEntity>>().ConvertUsing<LegacyRawConfigurationConverter>();

            // The legacy Id becomes ExternalId and RoomId becomes RoomAtDisplayId; the entity's
            // own Id, tenant and room navigation property are left unset by the mapper.
            config.CreateMap<LegacyDisplayScreen, DisplayScreenEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.ExternalId, x => x.MapFrom(s => s.Id))
                .ForMember(x => x.Tenant, x => x.Ignore())
                .ForMember(x => x.RoomAtDisplayId, x => x.MapFrom(s => s.RoomId))
                .ForMember(x => x.RoomAtDisplay, x => x.Ignore());

            config.CreateMap<LegacyAppUser, AppUserEntity>()
                .ForMember(x => x.Tenant, x => x.Ignore());

            // Same-type map for updating an existing user: the target's Id and TenantId survive,
            // and other matching members are overwritten.
            config.CreateMap<AppUserEntity, AppUserEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.TenantId, x => x.Ignore());

            config.CreateMap<LegacyDefectOption, DefectOptionEntity>()
                .ForMember(x => x.Id, x=> x.Ignore())
                .ForMember(x => x.ExternalId, x => x.MapFrom(d => d.Id));

            config.CreateMap<DefectOptionEntity, DefectOptionEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.TenantId, x => x.Ignore())
                .ForMember(x => x.Tenant, x => x.Ignore());

            // The legacy DefectOptionId is the external id, so it goes to DefectOptionExternalId
            // while the internal DefectOptionId and the screen link stay unmapped.
            config.CreateMap<LegacyRoomDefectOption, RoomDefectOptionEntity>()
                .ForMember(x => x.DisplayScreenId, x => x.Ignore())
                .ForMember(x => x.DisplayScreen, x => x.Ignore())
                .ForMember(x => x.DefectOptionId, x => x.Ignore())
                .ForMember(x => x.DefectOptionExternalId, x => x.MapFrom(d => d.DefectOptionId));

            // The legacy room's Id becomes the room-at-display key, and its Configurations
            // collection is mapped element by element through the configuration map below.
            config.CreateMap<LegacyIncludedRoom, IncludedRoomEntity>()
                .ForMember(x => x.RoomAtDisplayId, x => x.MapFrom(room => room.Id))
                .ForMember(x => x.IncludedRoomConfigurations, x => x.MapFrom(room => room.Configurations));

            // ReverseMap also registers the entity-to-legacy direction with the same member
            // matching.
            config.CreateMap<LegacyIncludedRoomConfiguration, IncludedRoomConfigurationEntity>()
                .ReverseMap();

            // Origin is stored as the text its ToString returns.
            config.CreateMap<LegacyTag, TagEntity>().ForMember(x => x.Origin, x => x.MapFrom((LegacyTag tag) => tag.Origin.ToString()));

            // Child collections are ignored, so mapping onto an existing screen does not replace
            // its defect options or included rooms; those have their own same-type maps.
            config.CreateMap<DisplayScreenEntity, DisplayScreenEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.TenantId, x => x.Ignore())
                .ForMember(x => x.Tenant, x => x.Ignore())
                .ForMember(x => x.RoomDefectOptions, x => x.Ignore())
                .ForMember(x => x.IncludedRooms, x => x.Ignore());

            config.CreateMap<RoomDefectOptionEntity, RoomDefectOptionEntity>()
                .ForMember(x => x.DisplayScreenId, x => x.Ignore())
                .ForMember(x => x.DisplayScreen, x => x.Ignore())
                .ForMember(x => x.DefectOptionId, x => x.Ignore())
                .ForMember(x => x.DefectOption, x => x.Ignore());

            config.CreateMap<IncludedRoomEntity, IncludedRoomEntity>()
                .ForMember(x => x.DisplayScreenId, x => x.Ignore())
                .ForMember(x => x.DisplayScreen, x => x.Ignore())
                .ForMember(x => x.RoomAtDisplayId, x => x.Ignore())
                .ForMember(x => x.RoomAtDisplay, x => x.Ignore());

            config.CreateMap<IncludedRoomConfigurationEntity, IncludedRoomConfigurationEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.IncludedRoom, x => x.Ignore())
                .ForMember(x => x.IncludedRoomDisplayScreenId, x => x.Ignore())
                .ForMember(x => x.IncludedRoomRoomAtDisplayId, x => x.Ignore());

            // Legacy Id, Start and End become the appointment fields; the record's own Id is not
            // mapped.
            config.CreateMap<LegacyAppointmentRecord, RoomAppointmentRecordEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.AppointmentId, x => x.MapFrom(r => r.Id))
                .ForMember(x => x.AppointmentStart, x => x.MapFrom(r => r.Start))
                .ForMember(x => x.AppointmentEnd, x => x.MapFrom(r => r.End));

            config.CreateMap<RoomAppointmentRecordEntity, RoomAppointmentRecordEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.RoomAtDisplayId, x => x.Ignore())
                .ForMember(x => x.RoomAtDisplay, x => x.Ignore());

            config.CreateMap<LegacyInteractivityRecord, ScreenInteractivityRecordEntity>()
                .ForMember(x => x.DisplayScreenId, x => x.Ignore())
                .ForMember(x => x.DisplayScreen, x => x.Ignore());
        }

        private static DateTimeOffset ToDateTimeOffset(DateTime dateTime)
        {
            // The implicit DateTime-to-DateTimeOffset conversion applies the local offset to Local
            // and Unspecified values, which throws for MinValue east of UTC or MaxValue west of
            // UTC; the extremes therefore map straight to the DateTimeOffset extremes.
            if (dateTime == DateTime.MinValue)
            {
                return DateTimeOffset.MinValue;
            }

            if (dateTime == DateTime.MaxValue)
            {
                return DateTimeOffset.MaxValue;
            }

            // Implicit conversion: a Utc value gets offset zero, other kinds get the local zone's
            // offset for that moment.
            return dateTime;
        }

        /// <summary>
        /// Flattens the legacy object by reflection into one Key/Value entity per property.
        /// </summary>
        private class LegacyRawConfigurationConverter : ITypeConverter<LegacyRawConfiguration, List<RawConfigurationEntity>>
        {
            public List<RawConfigurationEntity> Convert(LegacyRawConfiguration source, List<RawConfigurationEntity> destination, ResolutionContext context)
            {
                // Appends to a destination list supplied by AutoMapper, otherwise starts a new
                // one.
                destination = destination ?? new List<RawConfigurationEntity>();

                // Uses the runtime type's public instance properties, so properties declared on a
                // subclass are included too.
                var properties = source.GetType().GetProperties();
                foreach (var property in properties)
                {
                    var propertyValue = property.GetValue(source);

                    // A null property yields no row, so a missing key means the value was null.
                    if (propertyValue != null)
                    {
                        string stringValue;
                        // Only a non-nullable DateTime goes through ConvertToDateTimeOffsetString;
                        // a DateTime? property has type Nullable<DateTime> and, like numbers and
                        // enums, is formatted by Convert.ToString with the current culture.
                        // Example: a property Floor holding 3 becomes Key "Floor", Value "3".
                        stringValue = property.PropertyType != typeof(DateTime)
                            ? System.Convert.ToString(propertyValue)
                            : RawConfigurationEntity.ConvertToDateTimeOffsetString((DateTime)propertyValue);

                        if (stringValue != null)
                        {
                            destination.Add(new RawConfigurationEntity { Key = property.Name, Value = stringValue });
                        }
                    }
                }

                return destination;
            }
        }
    }
}
