using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tallerel;
using Microsoft.Exchange.WebServices.Data;

namespace SyreTor.Models
{
    public abstract class MultiRoomDisplayScreen : DisplayScreen
    {
        protected MultiRoomDisplayScreen()
        {
            IncludedRooms = new List<IncludedRoom>();
        }

        /// <summary>
        /// A screen with no included rooms is inactive.
        /// </summary>
        public sealed override bool IsActive => IncludedRooms.Count > 0;

        public List<IncludedRoom> IncludedRooms { get; set; }
        /// <summary>
        /// Reloads every room on each access, sorted by display name; read it once per operation.
        /// </summary>
        public List<RoomAtDisplay> Rooms => IncludedRooms.Select(x => LoadRoom(x.Id)).OrderBy(x => x.DisplayName).ToList();

        public sealed override IEnumerable<int> GetAssociatedRoomsIds() => IncludedRooms.Select(x => x.Id);

        public sealed override bool IsAssociatedWith(RoomAtDisplay room) => IncludedRooms.Exists(x => x.Id == room.Id);

        public sealed override void Associate(RoomAtDisplay room)
        {
            // Id 0 is rejected. A room that is already included is not added twice.
            if (room.Id == 0) throw new ArgumentException("Cannot be associated with a room without an id", nameof(room));
            if (IsAssociatedWith(room)) return;

            IncludedRooms.Add(new IncludedRoom {Id = room.Id});
        }

        public sealed override void Deassociate(RoomAtDisplay room)
        {
            // Removing a room that is not included does nothing; only the first matching entry is
            // removed.
            if (!IsAssociatedWith(room)) return;

            int roomIndex = IncludedRooms.FindIndex(x => x.Id == room.Id);
            if (roomIndex > -1)
            {
                IncludedRooms.RemoveAt(roomIndex);
            }
        }

        public override async Task<IEnumerable<DisplayItem>> GetDisplayItemsAsync()
        {
            var currentTimeUtc = SystemTime.UtcNow();
            var screenNow = TimeZoneInfo.ConvertTimeFromUtc(currentTimeUtc, TimeZone);

            var items = new List<DisplayItem>();

            foreach (var room in Rooms)
            {
                // Meetings ending at or before the screen's local now are dropped; the comparison
                // uses local times, not UTC.
                var todaysEvents = (await GetTodaysRoomEventsAsync(room)).Where(appt => appt.Period.End > screenNow).OrderBy(appt => appt.Period.Start).ToList();
                var roomDescription = room.GetDescription(Tenant);
                var builder = new DisplayItemBuilder(this, screenNow, roomDescription);
                // Each room yields exactly one merged item.
                var item = DisplayItemBuilder.Merge(builder.Build(todaysEvents).ToList());
                item.MeetingPlace = room.DisplayName;
                item.RoomId = room.Id.ToString(); // free items carry none, and a meeting's ResourceId is not the room's id for every source
                item.InteractionFeatures = GetRoomInteractionFeatures(room);
                item.RoomDetail = GetDetail(room);
                item.Direction = GetRoomWayfindingIcon(room.Id);
                items.Add(item);
            }

            return items;
        }

        public string GetRoomWayfindingIcon(int id)
        {
            // An id that is not included throws InvalidOperationException. A room without
            // configurations reports "None".
            var room = IncludedRooms.First(r => r.Id == id);
            return room.Configurations != null ? room.WayfindingIcon : "None";
        }

        /// <remarks>
        /// Do not use this mehod to check whether the screen is associated with a room, because a room can be disassociate with a screen,
        /// but the screen might still control a room, how is that even possible?
        /// Imagine a 4 rooms is set in configuration, the screen is first associating with the 4 rooms.
        /// Then back in configuration the 4 rooms are unassociation with the screen, but no other changes are made.
        /// Now what happens is that the configurations is set to defaults when not associated with the screen.
        /// So if the configurations is considered when checking for association, then the screen will control a room it not associated with.
        /// </remarks>
        public RoomInteractionFeatures GetRoomInteractionFeatures(RoomAtDisplay room)
        {
            if (!IsAssociatedWith(room))
            {
                throw new ArgumentException("This screen is not associated with room: " + room.Id);
            }
            var roomDisplayScreen = Tenant.GetRoomDisplayScreenFor(room);
            return new RoomInteractionFeatures()
            {
                BookingEnabled = EffectiveInteractionFeatures.BookingEnabled && roomDisplayScreen.BookingEnabled,
                ReschedulingEnabled = EffectiveInteractionFeatures.ReschedulingEnabled && roomDisplayScreen.ReschedulingEnabled,
                PinCodeRequired = roomDisplayScreen.PinCodeRequired
            };
        }

        protected async Task<IEnumerable<EventModel>> GetTodaysRoomEventsAsync(RoomAtDisplay room)
        {
            try
            {
                var events = await room.GetTodaysEventsAsync(this);
                // The room's display name replaces whatever meeting place the source gave.
                events.ForEach(x => x.MeetingPlace = room.DisplayName);
                return events;
            }
            catch (Exception e) when ((e.InnerException ?? e) is ServiceResponseException srx)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_343, $"Fetching events for RoomId={room.Id} (Address={room.Address}) failed: {srx.Message}",e);
                return Enumerable.Empty<EventModel>();
            }
        }
    }
}
