/*
 * Sets up AutoMapper's static mapper with every conversion between domain objects and stored
 * entities: rooms from each data source, the four display screen kinds, users, defect options,
 * included rooms, tags, and appointment and interactivity records. RegisterMappings passes Config
 * to Mapper.Initialize, so these maps only exist after it has run. Maps from a domain class to an
 * entity write a fixed Type string, and the domain Id goes to ExternalId while the entity's own Id
 * is ignored. Maps from an entity type onto the same type ignore keys and navigation properties,
 * so copying one entity onto another leaves the target's identity and relations unchanged. Enum
 * members are stored as their names and read back through ToEnum.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using SyreTor.Models;
using RoomMate.Web.Analytics;
using RoomMate.Web.DataSources.Booking;
using RoomMate.Web.DataSources.Cobot;
using RoomMate.Web.DataSources.Exchange;
using RoomMate.Web.DataSources.GoogleApps;
using RoomMate.Web.DataSources.Xml;
using RoomMate.Web.Domain;
using RoomMate.Web.FeatureToggles;
using RoomMate.Web.Models.Entities;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web {
    using FeatureToggle = RoomMate.Web.FeatureToggles.FeatureToggle; // inside: the stubbed FeatureToggle library holds a global namespace of this name
    public static class TypeMapConfig {
        public static void RegisterMappings() {
            // AutoMapper calls Config with its configuration expression, and every CreateMap below
            // is registered through that one call.
            Mapper.Initialize(Config);
        }

        /// <summary>
        /// Turns a stored name back into an enum value, falling back to default(T), the zero value,
        /// when parsing fails. Parsing is case-sensitive, so "foo" does not match a member named
        /// Foo. A string of digits also parses, even when no member has that value.
        /// </summary>
        private static T ToEnum<T>(string value) where T : struct {
            T result;
            return Enum.TryParse(value, out result) ? result : default(T);
        }

        /// <summary>
        /// DateTime.MinValue and MaxValue are mapped to the DateTimeOffset extremes directly.
        /// Converting them through the local offset could fall outside the DateTimeOffset range and
        /// throw.
        /// </summary>
        private static DateTimeOffset ToDateTimeOffset(DateTime dateTime) {
            if (dateTime == DateTime.MinValue)
                return DateTimeOffset.MinValue;
            if (dateTime == DateTime.MaxValue)
                return DateTimeOffset.MaxValue;

            // Implicit conversion: a Utc DateTime gets offset zero, and a Local or Unspecified one
            // gets the machine's local offset.
            return dateTime;
        }

        private static void Config(IMapperConfigurationExpression config) {
            config.CreateMap<DateTime, DateTimeOffset>().ConstructUsing(x => ToDateTimeOffset(x));
            // The reverse direction is handled entirely by the ToDateTimeWithKind extension.
            config.CreateMap<DateTimeOffset, DateTime>().ConstructUsing(offset => offset.ToDateTimeWithKind());

            // Each data source room class is filled from the shared room entity by matching member
            // names.
            config.CreateMap<RoomAtDisplayEntity, CobotRoom>();
            config.CreateMap<RoomAtDisplayEntity, XmlRoom>();
            config.CreateMap<RoomAtDisplayEntity, GoogleAppsRoom>();
            config.CreateMap<RoomAtDisplayEntity, ExchangeRoom>();
            config.CreateMap<RoomAtDisplayEntity, TallerelRoom>();

            // The Type column gets the name of the source class, so a stored row shows which room
            // kind it came from.
            config.CreateMap<CobotRoom, RoomAtDisplayEntity>()
                .ForMember(x => x.Type, x => x.MapFrom(s => "CobotRoom"));
            config.CreateMap<XmlRoom, RoomAtDisplayEntity>()
                .ForMember(x => x.Type, x => x.MapFrom(s => "XmlRoom"));
            config.CreateMap<GoogleAppsRoom, RoomAtDisplayEntity>()
                .ForMember(x => x.Type, x => x.MapFrom(s => "GoogleAppsRoom"));
            config.CreateMap<ExchangeRoom, RoomAtDisplayEntity>()
                .ForMember(x => x.Type, x => x.MapFrom(s => "ExchangeRoom"));
            config.CreateMap<TallerelRoom, RoomAtDisplayEntity>()
                .ForMember(x => x.Type, x => x.MapFrom(s => "TallerelRoom"));


            // Conversion in both directions is done by the named converter classes, not by member
            // matching.
            config.CreateMap<RawConfiguration, List<RawConfigurationEntity>>()
                .ConvertUsing<RawConfigurationConverter>();
            config.CreateMap<List<RawConfigurationEntity>, RawConfiguration>()
                .ConvertUsing<RawConfigurationEntityConverter>();

            // The entity's ExternalId becomes the domain Id, and RoomAtDisplayId becomes RoomId.
            // Tenant and the RoomAtDisplay navigation are left unset.
            config.CreateMap<DisplayScreenEntity, RoomDisplayScreen>()
                .ForMember(x => x.Id, x => x.MapFrom(e => e.ExternalId))
                .ForMember(x => x.Tenant, x => x.Ignore())
                .ForMember(x => x.RoomId, x => x.MapFrom(e => e.RoomAtDisplayId))
                .ForMember(x => x.RoomAtDisplay, x => x.Ignore());
            config.CreateMap<DisplayScreenEntity, ReceptionDisplayScreen>()
                .ForMember(x => x.Id, x => x.MapFrom(e => e.ExternalId))
                .ForMember(x => x.Tenant, x => x.Ignore());
            config.CreateMap<DisplayScreenEntity, AreaDisplayScreen>()
                .ForMember(x => x.Id, x => x.MapFrom(e => e.ExternalId))
                .ForMember(x => x.Tenant, x => x.Ignore());
            config.CreateMap<DisplayScreenEntity, MobileDisplayScreen>()
                .ForMember(x => x.Id, x => x.MapFrom(e => e.ExternalId))
                .ForMember(x => x.Tenant, x => x.Ignore());

            // Id is ignored so the entity keeps its own database key. The domain Id goes to
            // ExternalId, and Type records the screen kind.
            config.CreateMap<RoomDisplayScreen, DisplayScreenEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.ExternalId, x => x.MapFrom(s => s.Id))
                .ForMember(x => x.Type, x => x.MapFrom(s => "RoomDisplayScreen"))
                .ForMember(x => x.Tenant, x => x.Ignore())
                .ForMember(x => x.RoomAtDisplayId, x => x.MapFrom(s => s.RoomId))
                .ForMember(x => x.RoomAtDisplay, x => x.Ignore());
            config.CreateMap<ReceptionDisplayScreen, DisplayScreenEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.ExternalId, x => x.MapFrom(s => s.Id))
                .ForMember(x => x.Type, x => x.MapFrom(s => "ReceptionDisplayScreen"))
                .ForMember(x => x.Tenant, x => x.Ignore());
            config.CreateMap<AreaDisplayScreen, DisplayScreenEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.ExternalId, x => x.MapFrom(s => s.Id))
                .ForMember(x => x.Type, x => x.MapFrom(s => "AreaDisplayScreen"))
                .ForMember(x => x.Tenant, x => x.Ignore());
            // Every mobile screen written to an entity is stored with IsEnabled set to true,
            // whatever the source holds.
            config.CreateMap<MobileDisplayScreen, DisplayScreenEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.ExternalId, x => x.MapFrom(s => s.Id))
                .ForMember(x => x.Type, x => x.MapFrom(s => "MobileDisplayScreen"))
                .ForMember(x => x.IsEnabled, x => x.MapFrom(s => true))
                .ForMember(x => x.Tenant, x => x.Ignore());

            // ReverseMap adds the entity-to-toggle direction by member names. FeatureToggle here
            // is the alias declared inside the namespace.
            config.CreateMap<FeatureToggle, FeatureToggleEntity>().ReverseMap();

            config.CreateMap<AppUser, AppUserEntity>()
                .ForMember(x => x.Tenant, x => x.Ignore());
            config.CreateMap<AppUserEntity, AppUser>()
                .ForMember(x => x.Tenant, x => x.Ignore());
            // Copying one user entity onto another keeps the target's Id and TenantId.
            config.CreateMap<AppUserEntity, AppUserEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.TenantId, x => x.Ignore());

            // As with screens, the domain Id is stored as ExternalId, and the database Id is left
            // alone.
            config.CreateMap<DefectOption, DefectOptionEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.ExternalId, x => x.MapFrom(d => d.Id));
            config.CreateMap<DefectOptionEntity, DefectOption>()
                .ForMember(x => x.Id, x => x.MapFrom(d => d.ExternalId));
            config.CreateMap<DefectOptionEntity, DefectOptionEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.TenantId, x => x.Ignore())
                .ForMember(x => x.Tenant, x => x.Ignore());

            // The domain DefectOptionId holds the external id, so it is written to
            // DefectOptionExternalId. The foreign key columns and navigations are left unset.
            config.CreateMap<RoomDefectOption, RoomDefectOptionEntity>()
                .ForMember(x => x.DisplayScreenId, x => x.Ignore())
                .ForMember(x => x.DisplayScreen, x => x.Ignore())
                .ForMember(x => x.DefectOptionId, x => x.Ignore())
                .ForMember(x => x.DefectOptionExternalId, x => x.MapFrom(d => d.DefectOptionId))
                .ForMember(x => x.DefectOption, x => x.Ignore());
            config.CreateMap<RoomDefectOptionEntity, RoomDefectOption>()
                .ForMember(x => x.DefectOptionId, x => x.MapFrom(d => d.DefectOptionExternalId));

            // The included room's Id is the RoomAtDisplayId key. Its Configurations list is mapped
            // item by item with the IncludedRoomConfiguration map below.
            config.CreateMap<IncludedRoom, IncludedRoomEntity>()
                .ForMember(x => x.RoomAtDisplayId, x => x.MapFrom(room => room.Id))
                .ForMember(x => x.IncludedRoomConfigurations,
                    x => x.MapFrom(room => room.Configurations));

            config.CreateMap<IncludedRoomEntity, IncludedRoom>()
                .ForMember(x => x.Configurations,
                    x => x.MapFrom(entity => entity.IncludedRoomConfigurations))
                .ForMember(x => x.Id, x => x.MapFrom(entity => entity.RoomAtDisplayId));

            config.CreateMap<IncludedRoomConfiguration, IncludedRoomConfigurationEntity>().ReverseMap();

            // Origin is stored as the enum member's name. On reading, an unknown or empty name
            // turns into default(TagOrigin).
            config.CreateMap<Tag, TagEntity>()
                .ForMember(x => x.Origin, x => x.MapFrom(tag => tag.Origin.ToString()));
            config.CreateMap<TagEntity, Tag>()
                .ForMember(x => x.Origin,
                    x => x.MapFrom(tagEntity => ToEnum<TagOrigin>(tagEntity.Origin)));

            // The child collections are ignored, so copying one screen entity onto another keeps
            // the target's RoomDefectOptions and IncludedRooms. The child entities have their own
            // self maps below.
            config.CreateMap<DisplayScreenEntity, DisplayScreenEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.TenantId, x => x.Ignore())
                .ForMember(x => x.Tenant, x => x.Ignore())
                .ForMember(x => x.RoomDefectOptions,
                    x => x.Ignore())
                .ForMember(x => x.IncludedRooms, x => x.Ignore());
            // Only the option's data columns are copied; its screen and defect option links stay
            // as they are on the target.
            config.CreateMap<RoomDefectOptionEntity, RoomDefectOptionEntity>()
                .ForMember(x => x.DisplayScreenId, x => x.Ignore())
                .ForMember(x => x.DisplayScreen, x => x.Ignore())
                .ForMember(x => x.DefectOptionId, x => x.Ignore())
                .ForMember(x => x.DefectOption, x => x.Ignore());
            // The composite key parts, DisplayScreenId and RoomAtDisplayId, and their navigations
            // keep their target values.
            config.CreateMap<IncludedRoomEntity, IncludedRoomEntity>()
                .ForMember(x => x.DisplayScreenId, x => x.Ignore())
                .ForMember(x => x.DisplayScreen, x => x.Ignore())
                .ForMember(x => x.RoomAtDisplayId, x => x.Ignore())
                .ForMember(x => x.RoomAtDisplay, x => x.Ignore());
            // Id, the parent navigation and both parts of the parent key keep their target values,
            // so a configuration stays attached to its included room.
            config.CreateMap<IncludedRoomConfigurationEntity, IncludedRoomConfigurationEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.IncludedRoom, x => x.Ignore())
                .ForMember(x => x.IncludedRoomDisplayScreenId, x => x.Ignore())
                .ForMember(x => x.IncludedRoomRoomAtDisplayId, x => x.Ignore());

            // The record's Id, Start and End go to the Appointment-prefixed columns, and the
            // entity's own Id stays unset.
            config.CreateMap<AppointmentRecord, RoomAppointmentRecordEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.AppointmentId, x => x.MapFrom(r => r.Id))
                .ForMember(x => x.AppointmentStart, x => x.MapFrom(r => r.Start))
                .ForMember(x => x.AppointmentEnd, x => x.MapFrom(r => r.End));
            // Copying keeps the target's Id and its room link.
            config.CreateMap<RoomAppointmentRecordEntity, RoomAppointmentRecordEntity>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.RoomAtDisplayId, x => x.Ignore())
                .ForMember(x => x.RoomAtDisplay, x => x.Ignore());
            // Start and End are read back from the prefixed columns, mirroring the forward map.
            config.CreateMap<RoomAppointmentRecordEntity, AppointmentRecord>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.Id, x => x.MapFrom(e => e.AppointmentId))
                .ForMember(x => x.Start, x => x.MapFrom(e => e.AppointmentStart))
                .ForMember(x => x.End, x => x.MapFrom(e => e.AppointmentEnd));

            // CommandType is stored as the enum member's name; the screen link is left unset.
            config.CreateMap<InteractivityRecord, ScreenInteractivityRecordEntity>()
                .ForMember(x => x.DisplayScreenId, x => x.Ignore())
                .ForMember(x => x.DisplayScreen, x => x.Ignore())
                .ForMember(x => x.CommandType, x => x.MapFrom(r => r.CommandType.ToString()));
            // An unrecognised stored name becomes default(RoomInteractionType).
            config.CreateMap<ScreenInteractivityRecordEntity, InteractivityRecord>()
                .ForMember(x => x.CommandType, x => x.MapFrom(e => ToEnum<RoomInteractionType>(e.CommandType)));
        }
    }
}
