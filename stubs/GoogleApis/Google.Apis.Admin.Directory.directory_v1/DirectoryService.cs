// Stand-in for Google.Apis.Admin.Directory.directory_v1: DirectoryService's calendar resources (list, get), read from the in-memory store seeded by the data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Services;
using Google.Apis.StandIn;

namespace Google.Apis.Admin.Directory.directory_v1
{
    public class DirectoryService : BaseClientService
    {
        public static class Scope
        {
            public const string AdminDirectoryResourceCalendarReadonly = "https://www.googleapis.com/auth/admin.directory.resource.calendar.readonly";
        }

        public DirectoryService(Initializer initializer) : base(initializer)
        {
            Resources = new ResourcesResource(this);
        }

        public override string Name => "admin";
        public override string BaseUri => "https://admin.googleapis.com/";
        public override string BasePath => "";
        public override IList<string> Features => new string[0];

        public virtual ResourcesResource Resources { get; }
    }

    internal static class ResourceStore
    {
        internal class Seed
        {
            public List<CalendarResource> Resources { get; set; } = new List<CalendarResource>();
        }

        internal const int PageSize = 100;

        internal static readonly Lazy<List<CalendarResource>> All =
            new Lazy<List<CalendarResource>>(() => (GoogleData.Load<Seed>().Resources ?? new List<CalendarResource>()).Where(r => r.ResourceId != null).ToList());
    }

    public class ResourcesResource
    {
        public ResourcesResource(DirectoryService service) { Calendars = new CalendarsResource(service); }

        public virtual CalendarsResource Calendars { get; }

        public class CalendarsResource
        {
            private readonly DirectoryService _service;

            public CalendarsResource(DirectoryService service) { _service = service; }

            public virtual ListRequest List(string customer) => new ListRequest(_service, customer);
            public virtual GetRequest Get(string customer, string calendarResourceId) => new GetRequest(_service, customer, calendarResourceId);

            public abstract class ResourceRequest<T> where T : class
            {
                private readonly DirectoryService _service;
                private readonly string _customer;

                internal ResourceRequest(DirectoryService service, string customer)
                {
                    _service = service;
                    _customer = customer;
                }

                internal abstract T Run(List<CalendarResource> all);

                public T Execute()
                {
                    GoogleData.Authorize(_service);
                    if (string.IsNullOrEmpty(_customer)) throw Error(HttpStatusCode.BadRequest, "Bad Request");
                    // Results come from a process-wide list, read once from the data file without
                    // the resources that lack a ResourceId, and each caller gets its own copy.
                    // Unlike the real service, no HTTP request is sent.
                    lock (ResourceStore.All) return GoogleData.Copy(Run(ResourceStore.All.Value));
                }

                public Task<T> ExecuteAsync() => Task.Run(() => Execute());

                internal Exception Error(HttpStatusCode status, string message) => GoogleData.Error(_service.Name, status, message);
            }

            // One page of resources; NextPageToken is the offset of the next page.
            public class ListRequest : ResourceRequest<CalendarResources>
            {
                public ListRequest(DirectoryService service, string customer) : base(service, customer) { }

                /// <summary>
                /// This ListRequest has no MaxResults, so a page always holds up to
                /// ResourceStore.PageSize (100) items. With 250 seeded resources, the first call
                /// returns items 0–99 and token "100", the next returns "200", and the third
                /// returns the last 50 with a null token.
                /// </summary>
                public virtual string PageToken { get; set; }

                internal override CalendarResources Run(List<CalendarResource> all)
                {
                    int start = 0;
                    if (!string.IsNullOrEmpty(PageToken) && !int.TryParse(PageToken, NumberStyles.None, CultureInfo.InvariantCulture, out start))
                        throw Error(HttpStatusCode.BadRequest, "Invalid page token.");
                    var page = all.Skip(start).Take(ResourceStore.PageSize).ToList();
                    var next = start + page.Count;
                    return new CalendarResources { Items = page, NextPageToken = next < all.Count ? next.ToString(CultureInfo.InvariantCulture) : null };
                }
            }

            public class GetRequest : ResourceRequest<CalendarResource>
            {
                private readonly string _id;

                public GetRequest(DirectoryService service, string customer, string calendarResourceId) : base(service, customer) { _id = calendarResourceId; }

                internal override CalendarResource Run(List<CalendarResource> all) =>
                    all.FirstOrDefault(r => r.ResourceId == _id) ?? throw Error(HttpStatusCode.NotFound, "Resource Not Found: " + _id);
            }
        }
    }
}

namespace Google.Apis.Admin.Directory.directory_v1.Data
{
    public class CalendarResource
    {
        public virtual string ResourceId { get; set; }
        public virtual string ResourceName { get; set; }
        public virtual string ResourceEmail { get; set; }
        public virtual string ResourceDescription { get; set; }
        public virtual string ResourceType { get; set; }
    }

    public class CalendarResources
    {
        public virtual IList<CalendarResource> Items { get; set; }
        public virtual string NextPageToken { get; set; }
    }
}
