// Stand-in for the EWS Managed API service surface (ExchangeServiceBase, ExchangeService, credentials, views, search filters, results, responses, exceptions).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;

namespace Microsoft.Exchange.WebServices.Data
{
    public delegate void ResponseHeadersCapturedHandler(WebHeaderCollection responseHeaders);
    public interface ITraceListener { void Trace(string traceType, string traceMessage); }

    public abstract class ExchangeServiceBase
    {
        internal ExchangeServiceBase(ExchangeVersion requestedServerVersion) { RequestedServerVersion = requestedServerVersion; }
        /// <summary>
        /// Nothing in this stub raises this event; the EWS Managed API raises it with the HTTP
        /// response headers after each request when a handler is attached.
        /// </summary>
        public event ResponseHeadersCapturedHandler OnResponseHeadersCaptured;
        public ExchangeCredentials Credentials { get; set; }
        public ITraceListener TraceListener { get; set; }
        public bool TraceEnabled { get; set; }
        public TraceFlags TraceFlags { get; set; } = TraceFlags.All;
        /// <summary>
        /// Any value is stored here; the EWS Managed API throws ArgumentException for a timeout
        /// below 1.
        /// </summary>
        public int Timeout { get; set; } = 100000;
        public CookieContainer CookieContainer { get; set; } = new CookieContainer();
        public string ConnectionGroupName { get; set; }
        public IDictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>();
        public IDictionary<string, string> HttpResponseHeaders { get; } = new Dictionary<string, string>();
        public bool KeepAlive { get; set; } = true;
        public bool PreAuthenticate { get; set; }
        public bool UseDefaultCredentials { get; set; }
        /// <summary>
        /// This default is fixed here; the EWS Managed API appends its own version to this name.
        /// </summary>
        public string UserAgent { get; set; } = "ExchangeServicesClient";
        public IWebProxy WebProxy { get; set; }
        public bool AcceptGzipEncoding { get; set; } = true;
        public string ClientRequestId { get; set; }
        public bool SendClientLatencies { get; set; } = true;
        public ExchangeVersion RequestedServerVersion { get; }
        public ExchangeServerInfo ServerInfo { get; internal set; }
    }

    public abstract class ExchangeCredentials { public static implicit operator ExchangeCredentials(NetworkCredential credentials) => new WebCredentials(credentials); }
    public sealed class WebCredentials : ExchangeCredentials
    {
        public WebCredentials() : this(CredentialCache.DefaultCredentials) { }
        public WebCredentials(string username, string password) : this(new NetworkCredential(username, password)) { }
        public WebCredentials(string username, string password, string domain) : this(new NetworkCredential(username, password, domain)) { }
        public WebCredentials(ICredentials credentials) { Credentials = credentials; }
        public ICredentials Credentials { get; }
    }
    public sealed class OAuthCredentials : ExchangeCredentials
    {
        private readonly string token;
        public OAuthCredentials(string token) { if (string.IsNullOrEmpty(token)) throw new ArgumentNullException(nameof(token)); this.token = token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? token : "Bearer " + token; }
    }

    public sealed class ExchangeServerInfo
    {
        internal ExchangeServerInfo(Version v) { MajorVersion = v.Major; MinorVersion = v.Minor; MajorBuildNumber = v.Build; MinorBuildNumber = v.Revision; }
        public int MajorVersion { get; }
        public int MinorVersion { get; }
        public int MajorBuildNumber { get; }
        public int MinorBuildNumber { get; }
        public override string ToString() => $"{MajorVersion:00}.{MinorVersion:00}.{MajorBuildNumber:0000}.{MinorBuildNumber:000}";
    }

    public abstract class ViewBase { public PropertySet PropertySet { get; set; } }
    public abstract class PagedView : ViewBase
    {
        internal PagedView(int pageSize) { PageSize = pageSize; }
        /// <summary>
        /// Neither the constructor nor this setter checks the size here; the EWS Managed API throws
        /// ArgumentException when the page size is zero or less.
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// A negative offset is stored here; the EWS Managed API throws ArgumentException for it.
        /// </summary>
        public int Offset { get; set; }
    }
    public sealed class ItemView : PagedView { public ItemView(int pageSize) : base(pageSize) { } public ItemTraversal Traversal { get; set; } }
    public sealed class CalendarView : ViewBase
    {
        public CalendarView(DateTime startDate, DateTime endDate) { StartDate = startDate; EndDate = endDate; }
        public CalendarView(DateTime startDate, DateTime endDate, int maxItemsReturned) : this(startDate, endDate) { MaxItemsReturned = maxItemsReturned; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// This value is stored unchecked here; the EWS Managed API throws ArgumentException when
        /// it is set to zero or less.
        /// </summary>
        public int? MaxItemsReturned { get; set; }
        public ItemTraversal Traversal { get; set; }
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(Item item);
        internal static object Value(Item item, PropertyDefinitionBase p) { item.TryGetProperty(p, out object v); return v is byte[] b ? System.Convert.ToBase64String(b) : v is ServiceId id ? id.UniqueId : v; }
        internal static int Compare(object a, object b) => a == null || b == null ? (a == b ? 0 : a == null ? -1 : 1) : a is IComparable c ? c.CompareTo(a.GetType() == b.GetType() ? b : System.Convert.ChangeType(b, a.GetType())) : a.Equals(b) ? 0 : 1;
        public abstract class PropertyBasedFilter : SearchFilter { internal PropertyBasedFilter(PropertyDefinitionBase p, object value) { PropertyDefinition = p; Value = value is byte[] b ? System.Convert.ToBase64String(b) : value; } public PropertyDefinitionBase PropertyDefinition { get; } public object Value { get; } }
        public sealed class IsEqualTo : PropertyBasedFilter { public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { } internal override bool Matches(Item item) { var v = Value(item, PropertyDefinition); return v != null && Compare(v, Value) == 0; } }
        public sealed class IsLessThan : PropertyBasedFilter { public IsLessThan(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { } internal override bool Matches(Item item) { var v = Value(item, PropertyDefinition); return v != null && Compare(v, Value) < 0; } }
        public sealed class SearchFilterCollection : SearchFilter, IEnumerable<SearchFilter>
        {
            private readonly List<SearchFilter> _filters;
            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] searchFilters) : this(logicalOperator, (IEnumerable<SearchFilter>)searchFilters) { }
            public SearchFilterCollection(LogicalOperator logicalOperator, IEnumerable<SearchFilter> searchFilters) { LogicalOperator = logicalOperator; _filters = searchFilters.ToList(); }
            public LogicalOperator LogicalOperator { get; set; }
            /// <summary>
            /// A null filter is added here; the EWS Managed API rejects it with
            /// ArgumentNullException.
            /// </summary>
            public void Add(SearchFilter searchFilter) => _filters.Add(searchFilter);
            internal override bool Matches(Item item) => LogicalOperator == LogicalOperator.And ? _filters.All(f => f.Matches(item)) : _filters.Any(f => f.Matches(item));
            public IEnumerator<SearchFilter> GetEnumerator() => _filters.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    public sealed class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        internal FindItemsResults(List<TItem> items, int totalCount, bool moreAvailable, int? nextPageOffset) { Items = new Collection<TItem>(items); TotalCount = totalCount; MoreAvailable = moreAvailable; NextPageOffset = nextPageOffset; }
        public Collection<TItem> Items { get; }
        public Collection<HighlightTerm> HighlightTerms { get; } = new Collection<HighlightTerm>();
        public int TotalCount { get; }
        public bool MoreAvailable { get; }
        public int? NextPageOffset { get; }
        public IEnumerator<TItem> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class FindFoldersResults : IEnumerable<Folder>
    {
        internal FindFoldersResults(List<Folder> folders) { Folders = new Collection<Folder>(folders); TotalCount = folders.Count; }
        public Collection<Folder> Folders { get; }
        public int TotalCount { get; }
        /// <summary>
        /// Both values are fixed in this stub, so all folders come back as one page; the EWS
        /// Managed API takes both values from the server's paged response.
        /// </summary>
        public bool MoreAvailable => false;
        public int? NextPageOffset => null;
        public IEnumerator<Folder> GetEnumerator() => Folders.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class FindPeopleResults
    {
        internal FindPeopleResults(IEnumerable<Persona> personas) { Personas = new Collection<Persona>(personas.ToList()); TotalCount = Personas.Count; }
        public Collection<Persona> Personas { get; }
        public int? TotalCount { get; }
        /// <summary>
        /// Both indexes are fixed at zero here; the EWS Managed API reads them from the FindPeople
        /// response.
        /// </summary>
        public int? FirstMatchingRowIndex => 0;
        public int? FirstLoadedRowIndex => 0;
    }

    public class ServiceResponse
    {
        internal ServiceResponse() { Result = ServiceResult.Success; }
        internal ServiceResponse(SoapFaultDetails details) { Result = ServiceResult.Error; ErrorCode = details.error; ErrorMessage = details.message; foreach (var kv in details.errorDetails) ErrorDetails[kv.Key] = kv.Value; }
        public ServiceResult Result { get; }
        public ServiceError ErrorCode { get; }
        public string ErrorMessage { get; }
        public IDictionary<string, string> ErrorDetails { get; } = new Dictionary<string, string>();
        public Collection<PropertyDefinitionBase> ErrorProperties { get; } = new Collection<PropertyDefinitionBase>();
    }
    public sealed class GetItemResponse : ServiceResponse
    {
        internal GetItemResponse(Item item) { Item = item; }
        internal GetItemResponse(SoapFaultDetails details) : base(details) { }
        public Item Item { get; }
    }
    public sealed class AttendeeAvailability : ServiceResponse
    {
        internal AttendeeAvailability(IEnumerable<CalendarEvent> events) { CalendarEvents = new Collection<CalendarEvent>(events.ToList()); }
        public Collection<CalendarEvent> CalendarEvents { get; }
        public Collection<LegacyFreeBusyStatus> MergedFreeBusyStatus { get; } = new Collection<LegacyFreeBusyStatus>();
        /// <summary>
        /// These are fixed values in this stub; the EWS Managed API reports the view type the
        /// server returned and the attendee's working hours when the view includes them.
        /// </summary>
        public FreeBusyViewType ViewType => FreeBusyViewType.FreeBusy;
        public WorkingHours WorkingHours => null;
    }
    public sealed class GetUserAvailabilityResults
    {
        internal GetUserAvailabilityResults(ServiceResponseCollection<AttendeeAvailability> availability) { AttendeesAvailability = availability; }
        public ServiceResponseCollection<AttendeeAvailability> AttendeesAvailability { get; }
        public Collection<Suggestion> Suggestions { get; } = new Collection<Suggestion>();
    }
    public sealed class ServiceResponseCollection<TResponse> : IEnumerable<TResponse> where TResponse : ServiceResponse
    {
        private readonly List<TResponse> _responses;
        internal ServiceResponseCollection(IEnumerable<TResponse> responses) { _responses = responses.ToList(); }
        public int Count => _responses.Count;
        public TResponse this[int index] => _responses[index];
        public ServiceResult OverallResult => _responses.Select(r => r.Result).DefaultIfEmpty(ServiceResult.Success).Max();
        public IEnumerator<TResponse> GetEnumerator() => _responses.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Contact is always null here; the EWS Managed API fills it when contact data is returned with
    /// the resolution.
    /// </summary>
    public sealed class NameResolution { internal NameResolution(EmailAddress mailbox) { Mailbox = mailbox; } public EmailAddress Mailbox { get; } public Contact Contact => null; }
    public sealed class NameResolutionCollection : IEnumerable<NameResolution>
    {
        private readonly List<NameResolution> _items;
        internal NameResolutionCollection(IEnumerable<NameResolution> items) { _items = items.ToList(); }
        public int Count => _items.Count;
        public NameResolution this[int index] => _items[index];
        public IEnumerator<NameResolution> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class ExpandGroupResults : IEnumerable<EmailAddress>
    {
        internal ExpandGroupResults(IEnumerable<EmailAddress> members) { Members = new Collection<EmailAddress>(members.ToList()); }
        public Collection<EmailAddress> Members { get; }
        public int Count => Members.Count;
        public IEnumerator<EmailAddress> GetEnumerator() => Members.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Change { internal Change(ChangeType changeType) { ChangeType = changeType; } public ChangeType ChangeType { get; } }
    public sealed class ItemChange : Change
    {
        internal ItemChange(ChangeType changeType, ItemId itemId, Item item) : base(changeType) { ItemId = itemId; Item = item; }
        public Item Item { get; }
        public ItemId ItemId { get; }
        /// <summary>
        /// This is always false here; the EWS Managed API reports the read state for a read-flag
        /// change.
        /// </summary>
        public bool IsRead => false;
    }
    public sealed class ChangeCollection<TChange> : IEnumerable<TChange> where TChange : Change
    {
        private readonly List<TChange> _changes;
        internal ChangeCollection(IEnumerable<TChange> changes, string syncState, bool moreChangesAvailable) { _changes = changes.ToList(); SyncState = syncState; MoreChangesAvailable = moreChangesAvailable; }
        public int Count => _changes.Count;
        public TChange this[int index] => _changes[index];
        public string SyncState { get; }
        public bool MoreChangesAvailable { get; }
        public IEnumerator<TChange> GetEnumerator() => _changes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // The error a SOAP fault carries (built by reflection in 002's WrapAsServiceResponseException).
    internal sealed class SoapFaultDetails
    {
        private SoapFaultDetails() { }
        internal SoapFaultDetails(ServiceError error, string message, IDictionary<string, string> details = null) { this.error = error; this.message = message; if (details != null) errorDetails = details; }
        internal ServiceError error { get; set; }
        internal string message { get; set; }
        internal IDictionary<string, string> errorDetails { get; set; } = new Dictionary<string, string>();
    }

    public class ServiceLocalException : Exception { public ServiceLocalException() { } public ServiceLocalException(string message) : base(message) { } public ServiceLocalException(string message, Exception innerException) : base(message, innerException) { } }
    public class ServiceRemoteException : Exception { public ServiceRemoteException() { } public ServiceRemoteException(string message) : base(message) { } public ServiceRemoteException(string message, Exception innerException) : base(message, innerException) { } }
    public class ServiceRequestException : ServiceRemoteException { public ServiceRequestException() { } public ServiceRequestException(string message) : base(message) { } public ServiceRequestException(string message, Exception innerException) : base(message, innerException) { } }
    public class ServiceResponseException : ServiceRemoteException
    {
        internal ServiceResponseException(ServiceResponse response) { Response = response; }
        public ServiceResponse Response { get; }
        public ServiceError ErrorCode => Response.ErrorCode;
        public override string Message => Response.ErrorMessage ?? ErrorCode.ToString();
    }
    public class ServiceVersionException : ServiceLocalException { public ServiceVersionException(string message) : base(message) { } }
    public class ServiceXmlDeserializationException : ServiceLocalException { public ServiceXmlDeserializationException(string message) : base(message) { } }
    public class PropertyException : ServiceLocalException { public PropertyException(string message, string name) : base(message) { Name = name; } public string Name { get; } }
    public class ServiceObjectPropertyException : PropertyException
    {
        public ServiceObjectPropertyException(PropertyDefinitionBase propertyDefinition) : this("You must load or assign this property before you can read its value.", propertyDefinition) { }
        public ServiceObjectPropertyException(string message, PropertyDefinitionBase propertyDefinition) : base(message, propertyDefinition?.ToString()) { PropertyDefinition = propertyDefinition; }
        public PropertyDefinitionBase PropertyDefinition { get; }
    }
}
