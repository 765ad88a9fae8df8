using System;
using System.Net;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Reflection;

using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

using ExchangeWebServicesAbstractions.Helpers;



#region ExchangeWebServicesAbstractions/FindPeopleResultsBase.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Encapsulates the results of finding people using searching either the mailbox directory or the Personas aggregating
	///     data from multiple sources.
	/// </summary>
	public abstract class FindPeopleResultsBase
	{
		/// <summary> Gets the results of a find people search. </summary>
		/// <remarks>
		///     The objects in this collection will be of type Persona or DirectoryPersona depending on the search options.
		///     Personas are returned when only loading the default set of properties or loading properties using the
		///     AdditionalProperties property of the SearchOptions instance.
		///     For an object to be of type DirectoryPersona, the SearchOptions instance used in the search must have the
		///     useAddressBook property set to true. Additionally, the Personas AdditionalProperties on the SearchOptions instance
		///     cannot contain any properties unavailable on the DirectoryPersona properties, and the AdditionalProperties property
		///     on the SearchOptions instance cannot be used to load additional properties.
		/// </remarks>
		public virtual Collection<PersonaBase> Personas
		{
			// Every member of this base throws. FindPeopleResultsWrapper supplies the values.
			get { throw new NotImplementedException(); }
		}

		/// <summary>
		///     Gets the total number of personas in the search scope.
		/// </summary>
		public virtual int? TotalCount
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>
		///     Gets the index of the first persona matching the search query.
		/// </summary>
		public virtual int? FirstMatchingRowIndex
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>
		///     Gets the index of the first loaded persona.
		/// </summary>
		public virtual int? FirstLoadedRowIndex
		{
			get { throw new NotImplementedException(); }
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/FindPeopleResultsWrapper.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Encapsulates the results of finding people using searching either the mailbox directory or the Personas aggregating
	///     data from multiple sources.
	/// </summary>
	public class FindPeopleResultsWrapper : FindPeopleResultsBase
	{
		/// <summary>
		/// Filled once in the constructor. The wrapper is a snapshot and does not follow later
		/// changes to the source results.
		/// </summary>
		private readonly IList<PersonaBase> _personas;
		private readonly int? _totalCount;
		private readonly int? _firstMachingRowIndex;
		private readonly int? _firstLoadedRowIndex;

		/// <summary>
		///     Gets the results of a find people search.
		/// </summary>
		/// <remarks>
		///     The objects in this collection will be of type Persona or DirectoryPersona depending on the search options.
		///     Personas are returned when only loading the default set of properties or loading properties using the
		///     AdditionalProperties property of the SearchOptions instance.
		///     For an object to be of type DirectoryPersona, the SearchOptions instance used in the search must have the
		///     useAddressBook property set to true. Additionally, the Personas AdditionalProperties on the SearchOptions instance
		///     cannot contain any properties unavailable on the DirectoryPersona properties, and the AdditionalProperties property
		///     on the SearchOptions instance cannot be used to load additional properties.
		/// </remarks>
		public override Collection<PersonaBase> Personas
		{
			// A new Collection is built on each read, but it wraps the same stored list without
			// copying it. Edits made through the returned collection therefore change the stored
			// personas.
			get { return new Collection<PersonaBase>(_personas); }
		}

		/// <summary>
		///     Gets the total number of personas in the search scope.
		/// </summary>
		public override int? TotalCount
		{
			get { return _totalCount; }
		}

		/// <summary>
		///     Gets the index of the first persona matching the search query.
		/// </summary>
		public override int? FirstMatchingRowIndex
		{
			get { return _firstMachingRowIndex; }
		}

		/// <summary>
		///     Gets the index of the first loaded persona.
		/// </summary>
		public override int? FirstLoadedRowIndex
		{
			get { return _firstLoadedRowIndex; }
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="FindPeopleResultsWrapper"/> class.
		/// </summary>
		/// <param name="results">The results.</param>
		/// <param name="service">The service.</param>
		public FindPeopleResultsWrapper(FindPeopleResults results, AbstractExchangeServiceWrapper service)
		{
			// Counts and indexes are copied eagerly, so later reads do not touch the raw
			// FindPeopleResults.
			_totalCount = results.TotalCount;
			_firstMachingRowIndex = results.FirstMatchingRowIndex;
			_firstLoadedRowIndex = results.FirstLoadedRowIndex;
			// Each persona is wrapped through the service once, here, rather than on every read of
			// Personas.
			_personas = results.Personas.Select(x => service.CreateWrapperFor<PersonaBase>(x)).ToList();
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/GetItemResponseBase.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Provides properties and methods that encapsulate the GetItem response sent by Exchange.
	/// </summary>
	public abstract class GetItemResponseBase : ServiceResponseBase
	{
		protected GetItemResponseBase()
		{
		}

		/// <summary>
		///     Gets the item that was returned by the GetItem request.
		/// </summary>
		public virtual ItemBase Item
		{
			// The base throws. GetItemResponseWrapper returns the wrapped item.
			get { throw new NotImplementedException(); }
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/GetItemResponseWrapper.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Provides properties and methods that encapsulate the GetItem response sent by Exchange.
	/// </summary>
	public class GetItemResponseWrapper : GetItemResponseBase
	{
		private readonly GetItemResponse _response;
		private readonly AbstractExchangeServiceWrapper _service;

		/// <summary>
		///     Initializes a new instance of the <see cref="GetItemResponseWrapper"/> class.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <param name="service">The service.</param>
		/// <exception cref="ArgumentNullException">
		///     <para>service</para>
		/// </exception>
		public GetItemResponseWrapper(GetItemResponse response, AbstractExchangeServiceWrapper service)
		{
			// Both arguments are required. Either one being null fails here rather than on first
			// property access.
			if (response == null) throw new ArgumentNullException("response");
			if (service == null) throw new ArgumentNullException("service");

			_response = response;
			_service = service;
		}

		/// <summary>
		///     Gets the item that was returned by the GetItem request.
		/// </summary>
		public override ItemBase Item
		{
			// A response without an item yields null. Otherwise the raw item is wrapped through
			// the service.
			get { return _response.Item == null ? null : _service.CreateWrapperFor(_response.Item); }
		}

		/// <summary>
		///     Gets the the result of the service request.
		/// </summary>
		public override ServiceResult Result
		{
			get { return _response.Result; }
		}
		/// <summary>
		///     Gets the error code returned by the service request. This is a shortcut for ServiceResponse.ErrorDetails["ResponseCode"].
		/// </summary>
		public override ServiceError ErrorCode
		{
			get { return _response.ErrorCode; }
		}
		/// <summary>
		///     Gets the user-friendly error message returned by the service request.
		///     This is a shortcut for ServiceResponse.ErrorDetails["exception"]
		/// </summary>
		public override string ErrorMessage
		{
			get { return _response.ErrorMessage; }
		}
		/// <summary>
		///     Gets the details of the error that Exchange returned.
		///     This is convenient in case detailed information about the service error is required.
		/// </summary>
		/// <returns>The error detail collection</returns>
		public override IDictionary<string, string> ErrorDetails
		{
			get { return _response.ErrorDetails; }
		}
		/// <summary>
		///     Gets the error property.
		/// </summary>
		/// <returns>The error property.</returns>
		public override Collection<PropertyDefinitionBase> ErrorProperties
		{
			get { return _response.ErrorProperties; }
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/GetUserAvailabilityResultsBase.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Represents the availability results of a call to GetUserAvailability.
	/// </summary>
	public abstract class GetUserAvailabilityResultsBase
	{
		/// <summary>
		///     Gets the availability results for each attendee.
		/// </summary>
		/// <value>The attendees availability.</value>
		public virtual ServiceResponseCollectionBase<AttendeeAvailabilityBase> AttendeesAvailability
		{
			// The base throws. GetUserAvailabilityResultsWrapper supplies the results.
			get { throw new System.NotImplementedException(); }
		}

		/// <summary>
		///     Gets the suggested meetings.
		/// </summary>
		/// <value>The suggested meetings.</value>
		public virtual Collection<Suggestion> Suggestions
		{
			get { throw new System.NotImplementedException(); }
		}

		/// <summary>
		///     Will create an instance of this class.
		/// </summary>
		protected GetUserAvailabilityResultsBase()
		{
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/GetUserAvailabilityResultsWrapper.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Represents the availability results of a call to GetUserAvailability.
	/// </summary>
	public class GetUserAvailabilityResultsWrapper : GetUserAvailabilityResultsBase
	{
		private readonly GetUserAvailabilityResults _results;
		private readonly AbstractExchangeServiceWrapper _serviceWrapper;

		/// <summary>
		///     Gets the availability results for each attendee.
		/// </summary>
		/// <value>The attendees availability.</value>
		public override ServiceResponseCollectionBase<AttendeeAvailabilityBase> AttendeesAvailability
		{
			// A new collection wrapper is built on each access, over the same underlying
			// AttendeesAvailability.
			get { return new ServiceResponseCollectionWrapper<AttendeeAvailabilityBase, AttendeeAvailability>(_results.AttendeesAvailability, _serviceWrapper); }
		}

		/// <summary>
		///     Gets the suggested meetings.
		/// </summary>
		/// <value>The suggested meetings.</value>
		public override Collection<Suggestion> Suggestions
		{
			// Suggestions are returned as managed API types, without wrapping.
			get { return _results.Suggestions; }
		}

		/// <summary>
		///     Wraps a GetUserAvailabilityResults as an abstract results.
		/// </summary>
		/// <param name="results"></param>
		/// <param name="serviceWrapper"></param>
		public GetUserAvailabilityResultsWrapper(GetUserAvailabilityResults results, AbstractExchangeServiceWrapper serviceWrapper)
		{
			if (results == null) throw new ArgumentNullException("results");
			if (serviceWrapper == null) throw new ArgumentNullException("serviceWrapper");
			_results = results;
			_serviceWrapper = serviceWrapper;
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/AttendeeAvailabilityBaseExtensions.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Provides extension methods for instances of type <see cref="AttendeeAvailabilityBase"/>.
	/// </summary>
	public static class AttendeeAvailabilityBaseExtensions
	{
		/// <summary>
		///     Gets the free busy status of the attendee at a specific time.
		/// </summary>
		/// <param name="availability">The availability object.</param>
		/// <param name="dateTime">The time at which to check the attendees availability.</param>
		/// <returns></returns>
		public static LegacyFreeBusyStatus GetFreeBusyStatusAt(this AttendeeAvailabilityBase availability, DateTime dateTime)
		{
			// An attendee whose lookup failed reports NoData rather than being treated as free.
			if (availability.ErrorCode != ServiceError.NoError)
			{
				return LegacyFreeBusyStatus.NoData;
			}
			// Start is inclusive and end is exclusive, so back-to-back events do not both match.
			// At 10:00, an event from 9:00 to 10:00 does not match, and one from 10:00 to 11:00
			// does. When events overlap, the first in collection order wins. The comparison
			// ignores DateTime.Kind, so dateTime must use the same time base as the event times.
			CalendarEventBase calendarEventAtDateTime = availability.CalendarEvents.FirstOrDefault(x => dateTime >= x.StartTime && dateTime < x.EndTime);
			if (calendarEventAtDateTime != null)
			{
				return calendarEventAtDateTime.FreeBusyStatus;
			}
			// A time covered by no event counts as Free.
			return LegacyFreeBusyStatus.Free;
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/AutodiscoverServiceBaseExtensions.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Provides extension methods for instances of type <see cref="AutodiscoverServiceBase"/>.
	/// </summary>
	public static class AutodiscoverServiceBaseExtensions
	{
		/// <summary>
		/// Every member of UserSettingName, computed once and shared by both methods below. Both
		/// methods request the full list of settings.
		/// </summary>
		private static readonly UserSettingName[] AllUserSettingNames = ((UserSettingName[]) Enum.GetValues(typeof(UserSettingName))).ToArray();

		/// <summary>
		///     Gets all supported user settings for the specified user.
		/// </summary>
		/// <param name="autodiscoverService">The autodiscover service.</param>
		/// <param name="userSmtpAddress">The SMTP address of the user to retrieve the settings of.</param>
		/// <returns>The settings of the user.</returns>
		/// <exception cref="System.Net.WebException">
		///     The Autodiscover service could not be contacted.
		///     Authentication failed.
		///     Autodiscover could not find the user in Active Directory.
		/// </exception>
		/// <exception cref="ServiceLocalException">
		///     The service response was in an unexpected format.
		/// </exception>
		/// <exception cref="ArgumentException">
		///     One or more of the user addresses is null or empty.
		///     User addresses must be valid SMTP addresses.
		/// </exception>
		public static GetUserSettingsResponse GetAllUserSettings(this AutodiscoverServiceBase autodiscoverService, string userSmtpAddress)
		{
			return autodiscoverService.GetUserSettings(userSmtpAddress, AllUserSettingNames);
		}

		/// <summary>
		///     Gets all supported user settings for the specified users.
		/// </summary>
		/// <param name="autodiscoverService">The autodiscover service.</param>
		/// <param name="userSmtpAddresses">The SMTP addresses of the users to retrieve the settings of.</param>
		/// <returns>A <see cref="GetUserSettingsResponseCollection"/> holding the responses of the Autodiscover service.</returns>
		/// <exception cref="System.Net.WebException">
		///     The Autodiscover service could not be contacted.
		///     Authentication failed.
		///     Autodiscover could not find the user in Active Directory.
		/// </exception>
		/// <exception cref="ServiceLocalException">
		///     The service response was in an unexpected format.
		/// </exception>
		/// <exception cref="ArgumentException">
		///     One or more of the user addresses is null or empty.
		///     User addresses must be valid SMTP addresses.
		/// </exception>
		public static GetUserSettingsResponseCollection GetAllUsersSettings(this AutodiscoverServiceBase autodiscoverService, IEnumerable<string> userSmtpAddresses)
		{
			return autodiscoverService.GetUsersSettings(userSmtpAddresses, AllUserSettingNames);
		}

		/// <summary>
		///     This method returns the maximum number of user supported by the GetAllUsersSettings.
		///     This number depends with the value of the requested server version.
		/// </summary>
		/// <param name="autodiscoverService">The autodiscover service.</param>
		/// <returns>Number of users</returns>
		public static int GetMaximumSupportedBatchSize(this AutodiscoverServiceBase autodiscoverService)
		{
			// Only a requested version of exactly Exchange2010_SP1 gives 20. Every other version,
			// older or newer, gives 90.
			if (autodiscoverService.RequestedServerVersion != ExchangeVersion.Exchange2010_SP1)
			{
				return 90;
			}
			return 20;
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/ExchangeBaseServiceExtensions.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Provides extension methods for instances of type <see cref="ExchangeBaseService" />.
	/// </summary>
	public static class ExchangeBaseServiceExtensions
	{
		#region Private Variables

		/// <summary>
		/// These names are used as keys into the service's header dictionary and cookie container.
		/// Getters and setters must use the same names.
		/// </summary>
		private const string AnchorMailboxHeaderName = "X-AnchorMailbox";
		private const string PreferAffinityHeaderName = "X-PreferServerAffinity";
		private const string BackEndOverrideCookieName = "X-BackEndOverrideCookie";
		private const string ExchangeCookieName = "exchangecookie";

		#endregion Private Variables

		/// <summary>
		///     Read-only. Returns true if service is connected to Exchange Online (Office365).
		///     In certain cases may return false or exception.
		/// </summary>
		/// <returns>
		///     <c>true</c> if the specified service is exchange online; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsExchangeOnline(this ExchangeBaseService service)
		{
			var url = service.Url;

			// A service without a Url reports false instead of throwing.
			return url != null && EwsUrlHelper.IsExchangeOnlineEwsUrl(url);
		}

		/// <summary>
		///     Gets the SMTP address of the anchor mailbox or null if that header is not set.
		/// </summary>
		/// <param name="service">The service.</param>
		/// <returns>The SMTP address of the anchor mailbox.</returns>
		public static string GetAnchorMailbox(this ExchangeBaseService service)
		{
			string smtpAddress;
			// TryGetValue leaves smtpAddress null when the header is absent, so null means not
			// set.
			service.HttpHeaders.TryGetValue(AnchorMailboxHeaderName, out smtpAddress);
			return smtpAddress;
		}

		/// <summary>
		///     Sets the SMTP address of the anchor mailbox.
		/// </summary>
		/// <param name="service">The service.</param>
		/// <param name="smtpAddress">The SMTP address of the anchor mailbox.</param>
		public static void SetAnchorMailbox(this ExchangeBaseService service, string smtpAddress)
		{
			// Null or empty removes the header instead of sending an empty value. GetAnchorMailbox
			// then returns null.
			if (string.IsNullOrEmpty(smtpAddress))
			{
				service.HttpHeaders.Remove(AnchorMailboxHeaderName);
			}
			else
			{
				service.HttpHeaders[AnchorMailboxHeaderName] = smtpAddress;
			}
		}

		/// <summary>
		///     Gets a value indicating whether the service prefers affinity with the server.
		/// </summary>
		/// <param name="service">The service.</param>
		/// <returns>true if the service prefers affinity with the server; otherwise, false.</returns>
		public static bool GetPreferAffinity(this ExchangeBaseService service)
		{
			string rawValue;
			// A missing header means no affinity is preferred.
			if (!service.HttpHeaders.TryGetValue(PreferAffinityHeaderName, out rawValue))
			{
				return false;
			}
			bool value;
			// A value that does not parse as a boolean, such as "1", reads as false, because
			// TryParse leaves value false.
			bool.TryParse(rawValue, out value);
			return value;
		}

		/// <summary>
		///     Sets a value indicating whether the service prefers affinity with the server.
		/// </summary>
		/// <param name="service">The service.</param>
		/// <param name="value">true of the service prefers affinity; otherwise, false</param>
		public static void SetPreferAffinity(this ExchangeBaseService service, bool value)
		{
			// Only true is stored, as the literal "true". False removes the header, so a header
			// written here is always "true".
			if (value)
			{
				service.HttpHeaders[PreferAffinityHeaderName] = "true";
			}
			else
			{
				service.HttpHeaders.Remove(PreferAffinityHeaderName);
			}
		}

		/// <summary>
		/// Gets the back end override cookie.
		/// </summary>
		/// <param name="service">The service.</param>
		/// <returns>The back end override cookie.</returns>
		public static string GetBackEndOverrideCookie(this ExchangeBaseService service)
		{
			// Both CookieContainer and Url must be set. GetCookies throws for a null Uri. A
			// missing cookie gives null.
			var cookie = service.CookieContainer.GetCookies(service.Url)[BackEndOverrideCookieName];
			return cookie != null ? cookie.Value : null;
		}

		/// <summary>
		/// Gets the exchange cookie.
		/// </summary>
		/// <param name="service">The service.</param>
		/// <returns>The exchange cookie.</returns>
		public static string GetExchangeCookie(this ExchangeBaseService service)
		{
			// Same preconditions and null result as GetBackEndOverrideCookie.
			var cookie = service.CookieContainer.GetCookies(service.Url)[ExchangeCookieName];
			return cookie != null ? cookie.Value : null;
		}

		/// <summary>
		///     Subscribes for notifications in the specified folder.
		/// </summary>
		/// <param name="service">The service.</param>
		/// <param name="folderId">The id of the folder to subscribe in.</param>
		/// <param name="eventTypes">The event types to subscribe to.</param>
		/// <returns>An asynchronous response for the subscribe operation.</returns>
		public static StreamingSubscriptionBase SubscribeToStreamingNotifications(this ExchangeBaseService service, FolderId folderId, params EventType[] eventTypes)
		{
			// The single folder is wrapped in an array for the multi-folder overload. A null
			// folder is rejected here rather than being passed inside the array.
			if (folderId == null) throw new ArgumentNullException("folderId");
			return service.SubscribeToStreamingNotifications(new[] { folderId }, eventTypes);
		}

		public static async System.Threading.Tasks.Task<string> FindSmtpAddressByDistinguishedName(this ExchangeBaseService service, string distinguishedName)
		{
			if (distinguishedName == null) throw new ArgumentNullException("distinguishedName");
			// Input that fails the distinguished name check is rejected before any request is
			// sent.
			if (!Internal.Utils.IsDistinguishedName(distinguishedName)) throw new ArgumentOutOfRangeException("distinguishedName", "Is not a valid distinguished name");
			// Only results whose routing type is exactly "SMTP" count. The comparison is ordinal
			// and case-sensitive, so "smtp" would not match. Returns null when nothing matches.
			return (await service.ResolveName(distinguishedName)).Where(x => x.Mailbox.RoutingType == "SMTP").Select(x => x.Mailbox.Address).FirstOrDefault();
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/ExchangeVersionHelper.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	/// Parsing and display helpers for ExchangeVersion names, ordered by enum value.
	/// </summary>
	public static class ExchangeVersionHelper
	{
		/// <summary>
		///     A descending ordered list of all available versions.
		/// </summary>
		public static readonly IReadOnlyList<ExchangeVersion> AvailableVersions = ((ExchangeVersion[])Enum.GetValues(typeof(ExchangeVersion))).Reverse().ToList().AsReadOnly();

		/// <summary>
		/// Static initializers run in textual order. AvailableVersions must stay declared above
		/// Latest, and Latest above LatestString. Otherwise these read an uninitialized field and
		/// type initialization fails. Enum.GetValues returns values in ascending order, so after
		/// the reverse the first entry is the highest value.
		/// </summary>
		public static readonly ExchangeVersion Latest = AvailableVersions.First();

		public static readonly string LatestString = Latest.ToString();

		/// <summary>
		/// Null throws ArgumentException. A string not starting with "Exchange" throws
		/// ArgumentOutOfRangeException. A string that starts with "Exchange" but names no member of
		/// this enum falls back to Latest instead of failing. Both checks are case-sensitive.
		/// </summary>
		public static ExchangeVersion Parse(string value)
		{
			if (value == null) throw new ArgumentException("value");
			if (!value.StartsWith("Exchange"))
				throw new ArgumentOutOfRangeException("value", string.Format("{0} does represent a valid ExchangeVersion", value));
			ExchangeVersion result;
			if (!Enum.TryParse(value, out result))
			{
				// This version is not known by this instance of the ManagedAPI, we use the latest version then
				result = Latest;
			}
			return result;
		}

		public static string ToFriendlyName(ExchangeVersion version)
		{
			// The name must start with the eight characters "Exchange". For example,
			// Exchange2010_SP1 becomes "Exchange2010_SP1", then "Exchange 2010_SP1", then
			// "Exchange 2010 SP1".
			return version.ToString("G").Insert(8, " ").Replace('_', ' ');
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/PropertyDefinitionBaseExtensions.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Provides extension methods for instances of type <see cref="PropertyDefinitionBase" />.
	/// </summary>
	public static class PropertyDefinitionBaseExtensions
	{
		/// <summary>
		///     Internal method that returns true if this property is valid for a specific request type.
		/// </summary>
		/// <param name="property">The definition.</param>
		/// <param name="flags">The flags to match against.</param>
		/// <returns>True if property is valid for usage scenario.</returns>
		public static bool HasFlag(this PropertyDefinitionBase property, PropertyDefinitionFlags flags)
		{
			// Only PropertyDefinition carries these flags. Any other PropertyDefinitionBase
			// reports false without a reflection call.
			if (!(property is PropertyDefinition))
				return false;
			// Calls the non-public HasFlag of the managed API, passing the flags as an int.
			return (bool)_hasFlagsMethod.Invoke(property, new object[] { (int)flags });
		}

		/// <summary>
		/// Resolved once, at type initialization. If the library has no non-public instance HasFlag
		/// with one parameter, First throws, and every use of this class fails with
		/// TypeInitializationException.
		/// </summary>
		private static readonly MethodInfo _hasFlagsMethod = typeof(PropertyDefinition)
			.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
			.First(m => m.Name == "HasFlag" && m.GetParameters().Length == 1);
	}
}
#endregion



#region ExchangeWebServicesAbstractions/SearchFilterBuilder.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Provides methods that will help you construct <see cref="SearchFilter" />s against an abstract ExchangeService.
	/// </summary>
	public static class SearchFilterBuilder
	{
		/// <summary>
		///     Builds a search filter to find a item by CleanGlobalObjectId property.
		/// </summary>
		/// <param name="id">The clean global object id.</param>
		public static SearchFilter.IsEqualTo SearchByCleanGlobalObjectId(string id)
		{
			// The id is a hex string. It is converted to bytes and compared as Base64, matching
			// how the binary property value is sent.
			if (id == null) throw new ArgumentNullException("id");
			return new SearchFilter.IsEqualTo(ExtendedProperties.PidLidCleanGlobalObjectId, Base64EncodeCleanGlobalObjectId(id));
		}

		/// <summary>
		///     Builds a search filter to find an item by any CleanGlobalObjectId.
		/// </summary>
		/// <param name="ids">
		///     List of CleanGlobalObjectIds to search.
		/// </param>
		public static SearchFilter.SearchFilterCollection SearchByCleanGlobalObjectIds(params string[] ids)
		{
			if (ids == null) throw new ArgumentNullException("ids");
			// An empty list is rejected before any filter is built.
			if (ids.Length == 0) throw new ArgumentOutOfRangeException("ids");

			// One equality filter per id, joined with Or, so an item matching any one of the ids
			// is found.
			return new SearchFilter.SearchFilterCollection(LogicalOperator.Or, ids.Select(x =>
				new SearchFilter.IsEqualTo(ExtendedProperties.PidLidCleanGlobalObjectId, Base64EncodeCleanGlobalObjectId(x)))
				);
		}

		/// <summary>
		/// Two hex digits make one byte. For example, "040000" gives bytes 04 00 00, which encode
		/// as "BAAA". A trailing odd character is ignored. A pair that is not hex, including a "0x"
		/// prefix, throws FormatException. Upper and lower case digits both parse.
		/// </summary>
		private static string Base64EncodeCleanGlobalObjectId(string id)
		{
			var cleanGlobalObjectIdBytes = new byte[id.Length / 2];
			for (int i = 0; i < id.Length / 2; i++)
			{
				var digit = byte.Parse(id.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier);
				cleanGlobalObjectIdBytes[i] = digit;
			}
			return Convert.ToBase64String(cleanGlobalObjectIdBytes);
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/ServiceObjectBaseExtensions.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Extension methods for all EWS item types.
	/// </summary>
	public static class ServiceObjectBaseExtensions
	{
		/// <summary>
		/// Non-public members of the managed API, found by reflection once, when the class is first
		/// used. If propertyBag is not found, the next initializer throws and the whole class
		/// becomes unusable.
		/// </summary>
		private static readonly FieldInfo ServiceObjectPropertyBagField = typeof(ServiceObject).GetField("propertyBag", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly Type PropertyBagType = ServiceObjectPropertyBagField.FieldType;
		private static readonly FieldInfo RequestedPropertySetPropertyBagField = PropertyBagType.GetField("requestedPropertySet", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly MethodInfo IsPropertyLoadedPropertyBagMethod = PropertyBagType.GetMethod("IsPropertyLoaded", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly MethodInfo IsRequestedPropertyPropertyBagMethod = PropertyBagType.GetMethod("IsRequestedProperty", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly MethodInfo IsPropertyUpdatedPropertyBagMethod = PropertyBagType.GetMethod("IsPropertyUpdated", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>
		///     <para>Gets the full property set matching what was used when the service object was loaded or sent to the server.</para>
		///     <para>
		///         This property allows you to differentiate between the set of properties that have been loaded or assigned
		///         with a value and whose that have been explicitly requested for loading through server calls. Properties
		///         that have been requested but are lacking a loaded or assigned value will return a default value when
		///         attempting to be retrieved via their accessor. You can use this method to more easily differentiate a
		///         default value from an actual retrieved value.
		///     </para>
		/// </summary>
		public static PropertySet GetRequestedPropertySet(this ServiceObjectBase serviceObject)
		{
			// This method will only work if the service object is from the fork
			var forkedServiceObject = serviceObject as IServiceObjectWrapper;
			// Objects that are not IServiceObjectWrapper fall back to the loaded definitions. The
			// result then cannot tell a requested but unloaded property from a loaded one.
			if (forkedServiceObject == null)
			{
				// If it is not from the fork we will return a property set with the loaded definitions
				return new PropertySet(serviceObject.GetLoadedPropertyDefinitions());
			}

			var propertyBag = ServiceObjectPropertyBagField.GetValue(forkedServiceObject.ServiceObject);
			// Returns the property set instance stored in the property bag, not a copy. Changes to
			// it affect the service object.
			return ((PropertySet)RequestedPropertySetPropertyBagField.GetValue(propertyBag));
		}

		/// <summary>
		///     Gets a value indicating whether the specified property is loaded.
		/// </summary>
		/// <param name="serviceObject">The service object.</param>
		/// <param name="property">The property.</param>
		/// <returns>
		///     <c>true</c> if the specified property is loaded; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsPropertyLoaded(this ServiceObjectBase serviceObject, PropertyDefinitionBase property)
		{
			// The property is checked before any lookup, on both paths.
			if (property == null) throw new ArgumentNullException("property");

			// This will only work with the forked managed api
			var forkedServiceObject = serviceObject as IServiceObjectWrapper;
			if (forkedServiceObject == null)
			{
				// If this is not the forked API we will look at the loaded property definitions
				return serviceObject.GetLoadedPropertyDefinitions().Any(p => p == property);
			}
			// From here we are using the internal ServiceObjectPropertyBag.IsPropertyLoaded
			var propertyBag = ServiceObjectPropertyBagField.GetValue(forkedServiceObject.ServiceObject);
			return (bool)IsPropertyLoadedPropertyBagMethod.Invoke(propertyBag, new object[] { property });
		}

		/// <summary>
		///     Gets a value indicating whether the specified property is requested.
		/// </summary>
		/// <param name="serviceObject">The service object.</param>
		/// <param name="property">The property.</param>
		/// <returns>
		///     <c>true</c> if [is property requested] [the specified property]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsPropertyRequested(this ServiceObjectBase serviceObject, PropertyDefinitionBase property)
		{
			// Without the wrapper, "requested" falls back to "loaded".
			if (property == null) throw new ArgumentNullException("property");

			// This will only work with the forked managed api
			var forkedServiceObject = serviceObject as IServiceObjectWrapper;
			if (forkedServiceObject == null)
			{
				// If this is not the forked API we will look at the loaded property definitions
				return serviceObject.IsPropertyLoaded(property);
			}
			// From here we are using the internal ServiceObjectPropertyBag.IsRequestedProperty
			var propertyBag = ServiceObjectPropertyBagField.GetValue(forkedServiceObject.ServiceObject);
			return (bool)IsRequestedPropertyPropertyBagMethod.Invoke(propertyBag, new object[] { property });
		}

		/// <summary>
		///     Gets a value indicating whether the specified property is updated.
		/// </summary>
		/// <param name="serviceObject">The service object.</param>
		/// <param name="property">The property.</param>
		/// <returns>
		///     <c>true</c> if [is property updated] [the specified property]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsPropertyUpdated(this ServiceObjectBase serviceObject, PropertyDefinition property)
		{
			// Without the wrapper, "updated" falls back to "loaded", so a loaded but unchanged
			// property reports true.
			if (property == null) throw new ArgumentNullException("property");

			// This will only work with the forked managed api
			var forkedServiceObject = serviceObject as IServiceObjectWrapper;
			if (forkedServiceObject == null)
			{
				// If this is not the forked API we will look at the loaded property definitions
				return serviceObject.IsPropertyLoaded(property);
			}
			// From here we are using the internal ServiceObjectPropertyBag.IsPropertyUpdated
			var propertyBag = ServiceObjectPropertyBagField.GetValue(forkedServiceObject.ServiceObject);
			return (bool)IsPropertyUpdatedPropertyBagMethod.Invoke(propertyBag, new object[] { property });
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/ThrottlingPolicyParameter.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Defines values that specify the throttling policy parameter name.
	/// </summary>
	public abstract class ThrottlingPolicyParameter
	{
		/// <summary>
		///     Gets the name of the parameter.
		/// </summary>
		/// <value>The name.</value>
		public ThrottlingPolicyParameterName Name { get; private set; }

		/// <summary>
		///     Gets the limit for the throttling policy.
		/// </summary>
		/// <value>The limit.</value>
		public int Limit { get; private set; }

		/// <summary>
		/// Protected, so each parameter name is created only through its own sealed subclass.
		/// </summary>
		protected ThrottlingPolicyParameter(ThrottlingPolicyParameterName name, int limit)
		{
			Name = name;
			Limit = limit;
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/ThrottlingPolicyParameter.EWSMaxConcurrency.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Defines the values of the EWSMaxConcurrency parameter of a <see cref="ThrottlingPolicyViolation"/> 
	/// </summary>
	public sealed class EWSMaxConcurrencyThrottlingPolicyParameter : ThrottlingPolicyParameter
	{
		public EWSMaxConcurrencyThrottlingPolicyParameter(int limit) : base(ThrottlingPolicyParameterName.EWSMaxConcurrency, limit)
		{ }
	}
}
#endregion



#region ExchangeWebServicesAbstractions/ThrottlingPolicyParameter.HangingConnectionLimit.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Defines the values of the HangingConnectionLimit parameter of a <see cref="ThrottlingPolicyViolation"/> 
	/// </summary>
	public sealed class HangingConnectionLimitThrottlingPolicyParameter : ThrottlingPolicyParameter
	{
		public HangingConnectionLimitThrottlingPolicyParameter(int limit) : base(ThrottlingPolicyParameterName.HangingConnectionLimit, limit)
		{ }
	}
}
#endregion



#region ExchangeWebServicesAbstractions/ThrottlingPolicyParameter.EwsMaxSubscriptions.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Defines the values of the EwsMaxSubscriptions parameter of a <see cref="ThrottlingPolicyViolation"/> 
	/// </summary>
	public sealed class EwsMaxSubscriptionsThrottlingPolicyParameter : ThrottlingPolicyParameter
	{
		public EwsMaxSubscriptionsThrottlingPolicyParameter(int limit) : base(ThrottlingPolicyParameterName.EwsMaxSubscriptions, limit)
		{ }
	}
}
#endregion



#region ExchangeWebServicesAbstractions/ThrottlingPolicyParameter.EWSFindCountLimit.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Defines the values of the EWSFindCountLimitThrottlingPolicyParameter parameter of a <see cref="ThrottlingPolicyViolation"/> 
	/// </summary>
	public sealed class EWSFindCountLimitThrottlingPolicyParameter : ThrottlingPolicyParameter
	{
		public EWSFindCountLimitThrottlingPolicyParameter(int limit) : base(ThrottlingPolicyParameterName.EWSFindCountLimit, limit)
		{ }
	}
}
#endregion



#region ExchangeWebServicesAbstractions/ThrottlingPolicyViolation.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Defines the abstract values of a throttling policy violation of the current user.
	/// </summary>
	public class ThrottlingPolicyViolation
	{
		/// <summary>
		/// The violated parameter is required. The message may be null.
		/// </summary>
		public ThrottlingPolicyViolation(ThrottlingPolicyParameter violatedParameter, string message)
		{
			if (violatedParameter == null)
			{
				throw new ArgumentNullException("violatedParameter");
			}
			ViolatedParameter = violatedParameter;
			Message = message;
		}

		public ThrottlingPolicyParameter ViolatedParameter { get; private set; }

		public string Message { get; private set; }

		/// <summary>
		///     Attempts to parse a ServiceResponseException into a ThrottlingPolicyViolation.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <param name="violation">The violation.</param>
		/// <returns></returns>
		public static bool TryParseException(ServiceResponseException exception, out ThrottlingPolicyViolation violation)
		{
			if (exception == null) throw new ArgumentNullException("exception");

			violation = null;
			// A busy error must carry both "Policy" and "MaxConcurrencyLimit" in ErrorDetails. If
			// either is missing, the method returns false.
			if (exception.IsServiceError(ServiceError.ErrorServerBusy))
			{
				string policy;
				string limitValue;
				string message;
				if (!exception.Response.ErrorDetails.TryGetValue("Policy", out policy) ||
					!exception.Response.ErrorDetails.TryGetValue("MaxConcurrencyLimit", out limitValue))
				{
					return false;
				}
				// A non-numeric limit throws FormatException instead of returning false.
				var limit = Int32.Parse(limitValue);
				// The message stays null when ErrorMessage is absent.
				exception.Response.ErrorDetails.TryGetValue("ErrorMessage", out message);
				// Only these two policy names are recognised. Any other leaves violation null, and
				// the method returns false.
				switch (policy)
				{
					case "MaxConcurrency":
						violation = new ThrottlingPolicyViolation(new EWSMaxConcurrencyThrottlingPolicyParameter(limit), message);
						break;
					case "MaxStreamingConcurrency":
						violation = new ThrottlingPolicyViolation(new HangingConnectionLimitThrottlingPolicyParameter(limit), message);
						break;
				}
				return violation != null;
			}
			if (exception.IsServiceError(ServiceError.ErrorServerBusyForPushNotifications))
			{
				// The limit is read by indexer, so a missing "PolicyLimit" throws
				// KeyNotFoundException instead of returning false. The message comes from the
				// exception, not from ErrorDetails.
				var policyLimit = Int32.Parse(exception.Response.ErrorDetails["PolicyLimit"]);
				violation = new ThrottlingPolicyViolation(new EwsMaxSubscriptionsThrottlingPolicyParameter(policyLimit), exception.Message);
				return true;
			}
			if (exception.IsServiceError(ServiceError.ErrorServerBusyForFindItems))
			{
				// Same missing-key and parse behaviour as the push notification branch.
				var policyLimit = Int32.Parse(exception.Response.ErrorDetails["PolicyLimit"]);
				violation = new ThrottlingPolicyViolation(new EWSFindCountLimitThrottlingPolicyParameter(policyLimit), exception.Message);
				return true;
			}
			// Any other error code is not treated as a throttling violation.
			return false;
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/WebRequestHelper.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Provides helper functions to help apply ExchangeService settings to WebRequest instances.
	/// </summary>
	internal static class WebRequestHelper
	{
		/// <summary>
		/// Copies the service settings onto a raw HttpWebRequest. The authorization header is added
		/// before the service headers are applied. A header in HttpHeaders with the same name
		/// therefore replaces it, and every service header overrides a built-in one.
		/// </summary>
		public static void ApplySettings(this HttpWebRequest request, IExchangeServiceBase service)
		{
			// Set the connection group name since there is a shortage of this resource on the client
			request.ConnectionGroupName = service.ConnectionGroupName;

			// Assign cookies to the request from the container
			request.CookieContainer = service.CookieContainer;

			// Try to use the service OAuth credentials
			var credentials = service.Credentials as OAuthCredentials;
			if (credentials != null)
			{
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
				var type = credentials.GetType();
				// The token field of the OAuth credentials is read by reflection, and its value is
				// used as the header value as stored.
				var token = (string)type.GetField("token", flags).GetValue(credentials);
				request.Headers.Add("Authorization", token);
			}
			else if (service.Credentials is WebCredentials)
			{
				// Other credential kinds, including null, leave request.Credentials unset.
				request.Credentials = service.GetServiceCredentials();
			}
			// Override the builtin HttpHeaders with the service ones
			foreach (var header in service.HttpHeaders)
			{
				((NameValueCollection)request.Headers)[header.Key] = header.Value;
			}

			// Copy the rest of these default settings
			request.KeepAlive = service.KeepAlive;
			request.PreAuthenticate = service.PreAuthenticate;
			// Both timeouts are in milliseconds, so the value is copied unchanged.
			request.Timeout = service.Timeout;
			request.UseDefaultCredentials = service.UseDefaultCredentials;
			request.UserAgent = service.UserAgent;
			// A null WebProxy disables proxying for this request rather than falling back to the
			// default proxy.
			request.Proxy = service.WebProxy;
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/ItemChangeWrapper.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	///     Provides methods to easier read changes from a change stream.
	/// </summary>
	public class ItemChangeWrapper : ItemChangeBase
	{
		private readonly ChangeType _changeType;
		private readonly bool _isRead;
		private readonly ItemBase _item;
		private readonly ItemId _itemId;

		/// <summary>
		///     Gets the Item this atomic change represents.
		/// </summary>
		public override ItemBase Item
		{
			get { return _item; }
		}

		/// <summary>
		///     Gets the ChangeType of this change.
		/// </summary>
		public override ChangeType ChangeType
		{
			get { return _changeType; }
		}

		/// <summary>
		///     Gets the IsRead boolean of this change.
		/// </summary>
		public override bool IsRead
		{
			get { return _isRead; }
		}

		/// <summary>
		///     Gets the ItemId in which this changes occurred.
		/// </summary>
		public override ItemId ItemId
		{
			get { return _itemId; }
		}

		/// <summary>
		/// The item is wrapped once, at construction. A change without an item keeps null.
		/// </summary>
		public ItemChangeWrapper(ItemChange change, AbstractExchangeServiceWrapper service)
			: this(change.ChangeType, change.IsRead, change.Item == null ? null : service.CreateWrapperFor(change.Item), change.ItemId)
		{ }

		/// <summary>
		/// Values are stored as given. No argument is checked.
		/// </summary>
		public ItemChangeWrapper(ChangeType changeType, bool isRead, ItemBase item, ItemId itemId)
		{
			_changeType = changeType;
			_isRead = isRead;
			_item = item;
			_itemId = itemId;
		}
	}
}
#endregion



#region ExchangeWebServicesAbstractions/ComplexPropertyCollectionBase.cs

namespace ExchangeWebServicesAbstractions
{
	/// <summary>
	/// Represents an abstract wrapper of a ComplexPropertyCollection type.
	/// </summary>
	/// <typeparam name="TComplexProperty">The type of complex property in the collection.</typeparam>
	public class ComplexPropertyCollectionBase<TComplexProperty> : IEnumerable<TComplexProperty> where TComplexProperty : ComplexProperty
	{
		/// <summary>
		/// the amount of elements in the collection.
		/// </summary>
		/// <value>The count.</value>
		public virtual int Count
		{
			// Every member of this base throws. Wrapper subclasses override them.
			get { throw new System.NotImplementedException(); }
		}

		/// <summary>
		/// Gets the complex property at the specified index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public virtual TComplexProperty this[int index]
		{
			get { throw new System.NotImplementedException(); }
		}

		/// <summary>
		/// Determines whether the collection contains a specific value.
		/// </summary>
		/// <param name="complexProperty">The object to locate in the collection.</param>
		/// <returns></returns>
		public virtual bool Contains(TComplexProperty complexProperty)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Determines the index of a specific item in the collection.
		/// </summary>
		/// <param name="complexProperty">The object to locate in the collection.</param>
		/// <returns></returns>
		public virtual int IndexOf(TComplexProperty complexProperty)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An enumerator that can be used to iterate through the collection.</returns>
		public virtual IEnumerator<TComplexProperty> GetEnumerator()
		{
			throw new System.NotImplementedException();
		}

		///<returns>Returns an Enumerator over the contents of the object.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			// The non-generic enumerator forwards to the virtual generic one, so overriding
			// GetEnumerator covers both.
			return GetEnumerator();
		}
	}
}
#endregion
