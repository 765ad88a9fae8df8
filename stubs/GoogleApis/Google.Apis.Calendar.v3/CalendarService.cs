// Stand-in for Google.Apis.Calendar.v3: CalendarService with its Events, Calendars and CalendarList resources and data classes, over a process-wide in-memory store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.StandIn;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public static class Scope
        {
            public const string Calendar = "https://www.googleapis.com/auth/calendar";
        }

        public CalendarService(Initializer initializer) : base(initializer)
        {
            Events = new EventsResource(this);
            Calendars = new CalendarsResource(this);
            CalendarList = new CalendarListResource(this);
        }

        public override string Name => "calendar";
        public override string BaseUri => "https://www.googleapis.com/calendar/v3/";
        public override string BasePath => "calendar/v3/";
        public override IList<string> Features => new string[0];

        public virtual EventsResource Events { get; }
        public virtual CalendarsResource Calendars { get; }
        public virtual CalendarListResource CalendarList { get; }
    }

    // The in-memory Google Calendar: one entry per calendar id, seeded once per process from the data file.
    internal static class CalendarStore
    {
        internal class Seed
        {
            public List<StoredCalendar> Calendars { get; set; } = new List<StoredCalendar>();
            public List<SeedResource> Resources { get; set; } = new List<SeedResource>();
        }

        internal class SeedResource
        {
            public string ResourceName { get; set; }
            public string ResourceEmail { get; set; }
        }

        internal class StoredCalendar : Data.Calendar
        {
            public string AccessRole { get; set; }
            public List<Event> Events { get; set; } = new List<Event>();
            internal TimeZoneInfo Zone => FindZone(TimeZone);
            internal bool Writable => AccessRole == "writer" || AccessRole == "owner";
        }

        private static readonly Lazy<Dictionary<string, StoredCalendar>> Calendars = new Lazy<Dictionary<string, StoredCalendar>>(() =>
        {
            var seed = GoogleData.Load<Seed>();
            var all = new Dictionary<string, StoredCalendar>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in seed.Calendars ?? new List<StoredCalendar>())
            {
                c.TimeZone = c.TimeZone ?? "UTC";
                c.AccessRole = c.AccessRole ?? "writer";
                c.Events = c.Events ?? new List<Event>();
                foreach (var e in c.Events)
                {
                    e.Id = e.Id ?? NewId();
                    e.Status = e.Status ?? "confirmed";
                }
                all[c.Id] = c;
            }
            // Every calendar resource of the domain has its own calendar.
            foreach (var r in (seed.Resources ?? new List<SeedResource>()).Where(r => r.ResourceEmail != null && !all.ContainsKey(r.ResourceEmail)))
                all[r.ResourceEmail] = new StoredCalendar { Id = r.ResourceEmail, Summary = r.ResourceName, TimeZone = "UTC", AccessRole = "writer" };
            return all;
        });

        internal static T Run<T>(CalendarService service, string calendarId, Func<StoredCalendar, T> work)
        {
            GoogleData.Authorize(service);
            // One lock over the whole in-memory store makes every request, reads included, wait
            // for the one before it. The real service sends each request over HTTP instead.
            lock (Calendars)
            {
                if (calendarId == null || !Calendars.Value.TryGetValue(calendarId, out var calendar))
                    throw GoogleData.Error(service.Name, HttpStatusCode.NotFound, "Not Found");
                return work(calendar);
            }
        }

        internal static string NewId() => Guid.NewGuid().ToString("N");

        internal static TimeZoneInfo FindZone(string id)
        {
            // Ids are looked up as system zone ids. Under .NET Framework on Windows, IANA names
            // such as Europe/Paris, which the real API uses, are not found there, so such a
            // calendar falls back to UTC, as do unknown or empty ids.
            try { return string.IsNullOrEmpty(id) ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(id); }
            catch (Exception) { return TimeZoneInfo.Utc; }
        }
    }

    public abstract class CalendarRequest<T> where T : class
    {
        private readonly CalendarService _service;
        private readonly string _calendarId;

        internal CalendarRequest(CalendarService service, string calendarId)
        {
            _service = service;
            _calendarId = calendarId;
        }

        internal abstract T Run(CalendarStore.StoredCalendar calendar);

        public T Execute() => GoogleData.Copy(CalendarStore.Run(_service, _calendarId, Run));

        internal Exception Error(HttpStatusCode status, string message) => GoogleData.Error(_service.Name, status, message);

        internal void CheckWritable(CalendarStore.StoredCalendar calendar)
        {
            if (!calendar.Writable) throw Error(HttpStatusCode.Forbidden, "You need to have writer access to this calendar.");
        }

        internal void CheckTimes(Event e, TimeZoneInfo zone)
        {
            if (e.Start == null || e.End == null || !e.Start.IsSet || !e.End.IsSet) throw Error(HttpStatusCode.BadRequest, "Missing time.");
            if (e.End.ToUtc(zone) < e.Start.ToUtc(zone)) throw Error(HttpStatusCode.BadRequest, "The specified time range is empty.");
        }
    }

    public class EventsResource
    {
        private readonly CalendarService _service;

        public EventsResource(CalendarService service) { _service = service; }

        public virtual ListRequest List(string calendarId) => new ListRequest(_service, calendarId);
        public virtual GetRequest Get(string calendarId, string eventId) => new GetRequest(_service, calendarId, eventId);
        public virtual InsertRequest Insert(Event body, string calendarId) => new InsertRequest(_service, body, calendarId);
        public virtual PatchRequest Patch(Event body, string calendarId, string eventId) => new PatchRequest(_service, body, calendarId, eventId);

        public class ListRequest : CalendarRequest<Events>
        {
            public ListRequest(CalendarService service, string calendarId) : base(service, calendarId) { }

            public virtual DateTime? TimeMin { get; set; }
            public virtual DateTime? TimeMax { get; set; }
            /// <summary>
            /// This is never read. This Event has no recurrence, so each stored event already
            /// counts as a single one, and the list comes out the same either way.
            /// </summary>
            public virtual bool? SingleEvents { get; set; }

            // Events ending after TimeMin and starting before TimeMax, cancelled ones left out, earliest first.
            internal override Events Run(CalendarStore.StoredCalendar calendar)
            {
                var zone = calendar.Zone;
                var min = TimeMin?.ToUniversalTime();
                var max = TimeMax?.ToUniversalTime();
                var items = calendar.Events
                    .Where(e => e.Status != "cancelled" && e.Start != null && e.End != null)
                    .Where(e => (min == null || e.End.ToUtc(zone) > min) && (max == null || e.Start.ToUtc(zone) < max))
                    .OrderBy(e => e.Start.ToUtc(zone))
                    .ToList();
                // All matches come back at once. This Events has no NextPageToken and the request
                // has no MaxResults, unlike the real API, which pages its results.
                return new Events { Items = items };
            }
        }

        public class GetRequest : CalendarRequest<Event>
        {
            private readonly string _eventId;

            public GetRequest(CalendarService service, string calendarId, string eventId) : base(service, calendarId) { _eventId = eventId; }

            internal override Event Run(CalendarStore.StoredCalendar calendar) =>
                calendar.Events.FirstOrDefault(e => e.Id == _eventId) ?? throw Error(HttpStatusCode.NotFound, "Not Found");
        }

        public class InsertRequest : CalendarRequest<Event>
        {
            private readonly Event _body;

            public InsertRequest(CalendarService service, Event body, string calendarId) : base(service, calendarId) { _body = body; }

            internal override Event Run(CalendarStore.StoredCalendar calendar)
            {
                CheckWritable(calendar);
                var e = GoogleData.Copy(_body) ?? throw Error(HttpStatusCode.BadRequest, "Missing event.");
                CheckTimes(e, calendar.Zone);
                if (e.Id != null && calendar.Events.Any(x => x.Id == e.Id)) throw Error(HttpStatusCode.Conflict, "The requested identifier already exists.");
                e.Id = e.Id ?? CalendarStore.NewId();
                e.Status = e.Status ?? "confirmed";
                e.Organizer = e.Organizer ?? new Event.OrganizerData { Email = calendar.Id, DisplayName = calendar.Summary, Self = true };
                calendar.Events.Add(e);
                return e;
            }
        }

        public class PatchRequest : CalendarRequest<Event>
        {
            private readonly Event _body;
            private readonly string _eventId;

            public PatchRequest(CalendarService service, Event body, string calendarId, string eventId) : base(service, calendarId)
            {
                _body = body;
                _eventId = eventId;
            }

            // Fields set in the body replace the stored ones; the rest stay.
            internal override Event Run(CalendarStore.StoredCalendar calendar)
            {
                CheckWritable(calendar);
                var stored = calendar.Events.FirstOrDefault(e => e.Id == _eventId) ?? throw Error(HttpStatusCode.NotFound, "Not Found");
                var b = GoogleData.Copy(_body) ?? new Event();
                var patched = GoogleData.Copy(stored);
                patched.Summary = b.Summary ?? patched.Summary;
                patched.Location = b.Location ?? patched.Location;
                patched.Start = b.Start ?? patched.Start;
                patched.End = b.End ?? patched.End;
                patched.Attendees = b.Attendees ?? patched.Attendees;
                patched.Visibility = b.Visibility ?? patched.Visibility;
                patched.Status = b.Status ?? patched.Status;
                CheckTimes(patched, calendar.Zone);
                calendar.Events[calendar.Events.IndexOf(stored)] = patched;
                return patched;
            }
        }
    }

    public class CalendarsResource
    {
        private readonly CalendarService _service;

        public CalendarsResource(CalendarService service) { _service = service; }

        public virtual GetRequest Get(string calendarId) => new GetRequest(_service, calendarId);

        public class GetRequest : CalendarRequest<Data.Calendar>
        {
            public GetRequest(CalendarService service, string calendarId) : base(service, calendarId) { }

            internal override Data.Calendar Run(CalendarStore.StoredCalendar c) =>
                new Data.Calendar { Id = c.Id, Summary = c.Summary, TimeZone = c.TimeZone };
        }
    }

    public class CalendarListResource
    {
        private readonly CalendarService _service;

        public CalendarListResource(CalendarService service) { _service = service; }

        public virtual GetRequest Get(string calendarId) => new GetRequest(_service, calendarId);

        public class GetRequest : CalendarRequest<CalendarListEntry>
        {
            public GetRequest(CalendarService service, string calendarId) : base(service, calendarId) { }

            internal override CalendarListEntry Run(CalendarStore.StoredCalendar c) =>
                new CalendarListEntry { Id = c.Id, Summary = c.Summary, TimeZone = c.TimeZone, AccessRole = c.AccessRole };
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class Calendar
    {
        public virtual string Id { get; set; }
        public virtual string Summary { get; set; }
        public virtual string TimeZone { get; set; }
    }

    public class CalendarListEntry : Calendar
    {
        public virtual string AccessRole { get; set; }
    }

    public class Events
    {
        public virtual IList<Event> Items { get; set; }
    }

    public class Event
    {
        public virtual string Id { get; set; }
        public virtual string Status { get; set; }
        public virtual string Summary { get; set; }
        public virtual string Location { get; set; }
        public virtual string Visibility { get; set; }
        public virtual EventDateTime Start { get; set; }
        public virtual EventDateTime End { get; set; }
        public virtual OrganizerData Organizer { get; set; }
        public virtual IList<EventAttendee> Attendees { get; set; }

        public class OrganizerData
        {
            public virtual string Email { get; set; }
            public virtual string DisplayName { get; set; }
            public virtual bool? Self { get; set; }
        }
    }

    public class EventAttendee
    {
        public virtual string Email { get; set; }
        public virtual string DisplayName { get; set; }
        public virtual bool? Resource { get; set; }
        public virtual bool? Self { get; set; }
        public virtual string ResponseStatus { get; set; }
    }

    public class EventDateTime
    {
        // An all-day date, yyyy-MM-dd.
        public virtual string Date { get; set; }

        // RFC 3339 time with offset.
        [JsonProperty("dateTime")]
        public virtual string DateTimeRaw { get; set; }

        [JsonIgnore]
        public virtual DateTime? DateTime
        {
            get => DateTimeRaw == null ? (DateTime?)null : DateTimeOffset.Parse(DateTimeRaw, CultureInfo.InvariantCulture).UtcDateTime;
            set => DateTimeRaw = value == null ? null
                : value.Value.Kind == DateTimeKind.Utc ? value.Value.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture)
                : new DateTimeOffset(value.Value).ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
        }

        public virtual string TimeZone { get; set; }

        internal bool IsSet => DateTimeRaw != null || Date != null;

        // A dateTime as given; an all-day date at midnight in the event's or else the calendar's zone.
        internal DateTime ToUtc(TimeZoneInfo calendarZone)
        {
            if (DateTimeRaw != null) return DateTime.Value;
            if (Date == null) return System.DateTime.MinValue;
            var day = System.DateTime.ParseExact(Date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            return TimeZoneInfo.ConvertTimeToUtc(day, TimeZone != null ? CalendarStore.FindZone(TimeZone) : calendarZone);
        }
    }
}
