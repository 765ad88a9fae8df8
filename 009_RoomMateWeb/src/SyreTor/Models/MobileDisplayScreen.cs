/*
 * Builds the status data for the mobile page. For each included room it finds the event running
 * now and the period until the room's state next changes, then returns these with the screen's
 * info. Times are compared in UTC and shown in the screen's time zone. After the loop the tenant
 * records that this display was served.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tallerel;
using SyreTor.Localization;

namespace SyreTor.Models
{
    // The tenant's one mobile page (Display/Mobile): the free/busy status of the rooms included in it (licensed per room).
    public class MobileDisplayScreen : MultiRoomDisplayScreen
    {
        public sealed override DisplayScreenType Type => DisplayScreenType.Mobile;

        public async Task<DisplayStatusData> GetDisplayStatusDataAsync()
        {
            var utcNow = SystemTime.UtcNow();
            var screenNow = TimeZoneInfo.ConvertTimeFromUtc(utcNow, TimeZone);
            var statuses = new List<RoomStatus>();
            foreach (var room in Rooms)
            {
                var events = (await GetTodaysRoomEventsAsync(room)).ToList();
                // An event is current when now lies in [start, end), so a meeting that ends
                // exactly now no longer counts and the room shows as free.
                var current = events.FirstOrDefault(x => x.Period.StartUtc <= utcNow && utcNow < x.Period.EndUtc);
                // A busy room uses its meeting's period. A free room's period runs from now to the
                // earliest event start still ahead today, or to screenNow.EndOfDay() when none
                // follows. For example, at 10:20 with meetings at 11:00 and 14:00, the room is
                // free until 11:00.
                var period = current?.Period ?? new DateTimeRangeWithZone(screenNow,
                    events.Where(x => x.Period.StartUtc > utcNow).Select(x => x.Period.Start).DefaultIfEmpty(screenNow.EndOfDay()).Min(), TimeZone);
                // The remaining time is split below into whole hours (truncated) and the leftover
                // minutes, so 1 h 40 min gives 1 and 40.
                var left = period.EndUtc - utcNow;
                statuses.Add(new RoomStatus
                {
                    Id = room.Id.ToString(),
                    Name = room.DisplayName,
                    Owner = current == null ? null : AlternativeMeetingOwner ?? current.Owner,
                    MeetingTitle = current == null ? null : AlternativeMeetingTitle ?? (current.IsPrivate ? Localize(ScreenTexts.Private.AsLocalizable()) : current.Title),
                    Status = new CurrentStatus(current == null, (int)left.TotalHours, left.Minutes, new DisplayPeriodStringFormater(Culture, period, screenNow).PeriodString, current?.Period),
                    Capacity = room.Capacity ?? 0,
                    Description = room.Description,
                    ImagePath = room.ImagePath
                });
            }

            Tenant.UpdateDisplayLiveness(this);
            return new DisplayStatusData { ScreenInfo = GetScreenInfo(), Items = statuses };
        }

        protected override ScreenDetail GetDetail() => new ScreenDetail { Logo = Logo };
    }

    // A screen as the native display apps list it (Display/Screens).
    public class DisplayScreenDto
    {
        public DisplayScreenDto(DisplayScreen screen)
        {
            Id = screen.Id;
            Name = screen.Name;
            Type = screen.Type.ToString();
            IsActive = screen.IsActive;
        }

        public int Id { get; }
        public string Name { get; }
        public string Type { get; }
        public bool IsActive { get; }
    }
}
