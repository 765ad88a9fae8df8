namespace RoomMate.Web.DataSources.GoogleApps
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using System.Threading.Tasks;
	using System.Web;
	using System.Xml.Linq;
	using System.Xml.Serialization;
	using Google.Apis.Admin.Directory.directory_v1;
	using Google.Apis.Calendar.v3;
	using Google.Apis.Http;
	using Google.Apis.Requests;
	using Google.Apis.Services;
	using Microsoft.Extensions.Caching.Distributed;
	using Newtonsoft.Json;
	using Tallerel;
	using RoomMate.Web.DataSources.Common;
	using RoomMate.Web.Models;
	using Tenancy;

	/// <summary>
	/// Service which calls into Google APIs in order to get information about
	/// the Google Apps domain's calendar resources.
	/// </summary>
	public class CalendarResourceService
	{
		private readonly string _domain;
		private readonly DirectoryApiCalendarResourceService _calendarResourceService;
		private readonly LegacyGDATACalendarResourceService _legacyResourceService;

		/// <summary>
		/// Initializes a new instance of the <see cref="CalendarResourceService"/> class.
		/// </summary>
		/// <param name="authenticator">The authenticator callback to use when performing authentication.</param>
		/// <param name="domain">The Google Apps domain to communicate with.</param>
		public CalendarResourceService(Func<ApiScope, BaseClientService.Initializer> authenticator, string domain)
		{
			_domain = domain;
			
			// The authenticator is called once per API scope, so each inner service gets its own
			// initializer with credentials for the API it talks to.
			_calendarResourceService = new DirectoryApiCalendarResourceService(authenticator(ApiScope.DirectoryResourceApi));
			_legacyResourceService = new LegacyGDATACalendarResourceService(authenticator(ApiScope.LegacyResourceApi), domain);
		}

		/// <summary>
		/// Gets all of the calendar resources that belong to the domain.
		/// </summary>
		/// <returns>An execution context containing the retrieved calendar resources.</returns>
		public async Task<IEnumerable<GoogleAppsResource>> GetDomainResources()
		{
			IDistributedCache memory = Tallerel.IoC.Resolve<IDistributedCache>();
			// The cache key is built from the domain, so ClearCache with the same domain removes
			// this entry. A missing or empty cached string counts as a miss.
			string cachedResources = await memory.GetStringAsync(SharedCacheKeys.GetGoogleCalendarResourceService(_domain));
			if (!string.IsNullOrEmpty(cachedResources))
				return JsonConvert.DeserializeObject<List<GoogleAppsResource>>(cachedResources);
			// There is no lock around the fetch, so concurrent callers that all miss may each call
			// the APIs and each write the cache.
			List<GoogleAppsResource> resources = await PerformApiFetch();

			// The entry expires five minutes after being written, however often it is read. An
			// empty result serializes to "[]", which is non-empty, so an empty list is cached too.
			await memory.SetStringAsync(SharedCacheKeys.GetGoogleCalendarResourceService(_domain), JsonConvert.SerializeObject(resources), new DistributedCacheEntryOptions() {AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(5)});
			return resources;
		}

		/// <summary>
		/// Gets a calendar resource by id.
		/// </summary>
		/// <param name="id">The unique identifier for the calendar resource.</param>
		/// <returns>An execution context containing the retrieved calendar resource.</returns>
		public async Task<GoogleAppsResource> GetResource(string id)
		{
			var domainResources = await GetDomainResources();
			// The id match uses ordinal, case-sensitive string equality. SingleOrDefault throws if
			// two cached resources share an id.
			GoogleAppsResource resource = domainResources.SingleOrDefault(r => r.Id == id);
					
			if (resource == null)
			{
				// A resource not in the cached list, for example one added within the five-minute
				// window, is fetched on its own. The result is not added to the cache.
				resource = await PerformApiFetch(id);
			}
			return resource;
		}

		/// <summary>
		/// Clears the domain resource cache.
		/// </summary>
		/// <param name="domain">The domain.</param>
		public static void ClearCache(string domain)
		{
			Tallerel.IoC.Resolve<IDistributedCache>().Remove(SharedCacheKeys.GetGoogleCalendarResourceService(domain));
		}
		
		/// <summary>
		/// First attempts to perform an API fetch for domain calendar resources with the Directory API.
		/// In the event that an exception is encountered, falls back to making the call with the legacy
		/// GDATA API.
		/// </summary>
		/// <returns>An execution context containing the outcome of the operation.</returns>
		private async Task<List<GoogleAppsResource>> PerformApiFetch()
		{
			try
			{
				// The Directory call runs synchronously and reads every page before returning. A
				// failure on any page therefore falls back to the legacy API as a whole.
				return _calendarResourceService.GetDomainResources().ToList();
			}
			catch (Exception exceptionFromDirectoryApi)
			{
				try
				{
					return ((await _legacyResourceService.GetDomainResources()).ToList());
				}
				catch (Exception)
				{
					// Throw the first exception, because that's the "preferred" exception
					// The second will have been thrown only because the first failed
					throw exceptionFromDirectoryApi;
				}
			}
		}

		/// <summary>
		/// First attempts to perform an API fetch for the domain calendar resource with the specified id with the Directory API.
		/// In the event that an exception is encountered, falls back to making the call with the legacy
		/// GDATA API.
		/// </summary>
		/// <param name="resourceId">The unique identifier of the calendar resource.</param>
		/// <returns>An execution context containing the outcome of the operation.</returns>
		private async Task<GoogleAppsResource> PerformApiFetch(string resourceId)
		{
			try
			{
				// Any exception here, including an error response for an unknown id, leads to a
				// retry with the legacy API.
				var resource = await this._calendarResourceService.GetResource(resourceId);
				return resource;
			}
			catch (Exception exceptionFromDirectoryApi)
			{
				try
				{
					return await _legacyResourceService.GetResource(resourceId);
				}
				catch (Exception)
				{
					// Throw the first exception, because that's the "preferred" exception
					// The second will have been thrown only because the first failed
					throw exceptionFromDirectoryApi;
				}
			}
		}

		/// <summary>
		/// Service which uses the Google Apps Directory API to retrieve Calendar Resources.
		/// </summary>
		private class DirectoryApiCalendarResourceService
		{
			/// <summary>
			/// This is the Directory API alias for the customer account of the authenticated user,
			/// so no customer id has to be configured.
			/// </summary>
			private const string CustomerIdAliasForOwnOrganization = "my_customer";
			private readonly DirectoryService _directoryService;

			public DirectoryApiCalendarResourceService(Google.Apis.Services.BaseClientService.Initializer authenticator)
			{
				_directoryService = new DirectoryService(authenticator);
			}

			public IEnumerable<GoogleAppsResource> GetDomainResources()
			{
				List<GoogleAppsResource> resources = new List<GoogleAppsResource>();

				string pageToken = null;
				// The first request is sent without a page token. The loop ends once the response
				// carries no usable NextPageToken.
				do
				{
					var req = _directoryService.Resources.Calendars.List(CustomerIdAliasForOwnOrganization);
					if (!string.IsNullOrWhiteSpace(pageToken))
						req.PageToken = pageToken;
					var result = req.Execute();

					// A page with no resources can return null Items.
					if (result.Items != null)
						resources.AddRange(result.Items.Select(x => new GoogleAppsResource
						{
							Id = x.ResourceId,
							CommonName = x.ResourceName,
							Description = x.ResourceDescription,
							Email = x.ResourceEmail,
							ResourceType = x.ResourceType,
						}));
					pageToken = result.NextPageToken;
				} while (!string.IsNullOrWhiteSpace(pageToken));
				return resources;
			}

			public async Task<GoogleAppsResource> GetResource(string id)
			{
				var resource = await _directoryService.Resources.Calendars.Get(CustomerIdAliasForOwnOrganization, id)
					.ExecuteAsync();

				return new GoogleAppsResource
				{
					Id = resource.ResourceId, 
					CommonName = resource.ResourceName,
					Description = resource.ResourceDescription,
					Email = resource.ResourceEmail,
					ResourceType = resource.ResourceType,
				};
			}
		}
		
		/// <summary>
		/// Service which uses the legacy Google Data API to retrieve Calendar Resources.
		/// </summary>
		/// <remarks>
		/// This API is shut down! It is only used if the Directory API is disabled.
		/// </remarks>
		private class LegacyGDATACalendarResourceService : BaseClientService
		{
			private const string ApiUri = "https://apps-apis.google.com/a/feeds/calendar/resource/2.0/";
			private readonly string _domain;

			/// <summary>
			/// These overrides throw when read. The class derives from BaseClientService only to
			/// get the HttpClient that the initializer authenticates.
			/// </summary>
			public override string BasePath { get { throw new NotSupportedException(); } }
			public override string BaseUri { get { throw new NotSupportedException(); } }
			public override IList<string> Features { get { throw new NotSupportedException(); } }
			public override string Name { get { throw new NotSupportedException(); } }

			public LegacyGDATACalendarResourceService(BaseClientService.Initializer authenticator, string domain) : base(authenticator)
			{
				_domain = domain;
			}

			public async Task<IEnumerable<GoogleAppsResource>> GetDomainResources()
			{
				return await FetchResources(ApiUri + _domain + "/");
			}

			public async Task<GoogleAppsResource> GetResource(string id)
			{
				// SingleOrDefault gives null when the feed has no entry for the id and throws if
				// it has more than one.
				return (await FetchResources(ApiUri + _domain + "/" + id)).SingleOrDefault();
			}

			private async Task<IEnumerable<GoogleAppsResource>> FetchResources(string requestUri)
			{
				// URIs that differ only in letter case count as repeats.
				var seenUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				var resources = new List<GoogleAppsResource>();
				string nextUri = requestUri;

				while (nextUri != null)
				{
					// Track uris we have already accessed to prevent potential infinite-loop
					// In the event of a repeat of a uri, that suggests a Google Apps API problem
					if (!seenUrls.Add(nextUri))
					{
                        Tallerel.Log.Info(UncategorizedLogEvents.Uncategorized_327, "The same uri was requested twice: " + nextUri);
                        break;
					}

					// The page number is the count of distinct URIs requested so far, so the first
					// request is page 1.
					var page = seenUrls.Count;
					if (page > 1)
					{
                        Tallerel.Log.Info(UncategorizedLogEvents.Uncategorized_326, "Fetching page #"+ page +": " + nextUri);
					}

					var results = await this.FetchResourcesPage(nextUri, seenUrls.Count);
					nextUri = results.NextUri;
					resources.AddRange(results.Resources);
				}

				return resources;
			}

			private async Task<ResourcesPageResult> FetchResourcesPage(string requestUri, int pageNumber)
			{
				HttpResponseMessage result = PerformRequest(requestUri);
				if (result.IsSuccessStatusCode)
				{
					var apis = await GoogleAppsResource.FromResponse(result);
					var resources = new List<GoogleAppsResource>();
					resources.AddRange(apis.Resources);

					// The feed is expected to return full pages of 100. A short page that still
					// reports more results is only logged and does not stop paging.
					if (apis.Resources.Count < 100 && apis.HasMoreResults)
                        Tallerel.Log.Info(UncategorizedLogEvents.Uncategorized_328, "Requesting page #" + pageNumber + " (" + requestUri + ") resulted in only " + apis.Resources.Count + " resources, but more results are available. Expected a full page of 100 resources.");

					return new ResourcesPageResult
					{
						Resources = resources,
						NextUri = apis.HasMoreResults ? apis.NextUri : null
					};
				}

				// 400 means an expected API error
				if (result.StatusCode != HttpStatusCode.BadRequest)
				{
					// Any failure other than 400 is logged with its response body and then thrown.
					var stream = new StreamReader(result.Content.ReadAsStreamAsync().Result);
                    Tallerel.Log.Error(UncategorizedLogEvents.Uncategorized_329, string.Format("[Domain: {0}] Google Apps returned an error status code: {1}. Response body: {2}", _domain, result.StatusCode, stream.ReadToEnd()));
					throw new HttpResponseMessageException(result);
				}

				// A 400 body is parsed as XML. LoadDocument gives null when the body is not
				// well-formed XML.
				var document = LoadDocument(result.Content.ReadAsStreamAsync().Result);
				if (document != null && document.Root != null && document.Root.Name.LocalName == "AppsForYourDomainErrors")
				{
					// Select is deferred, so the attributes are read and int.Parse runs only when
					// the exception's errors are enumerated. A missing or non-numeric attribute
					// throws at that point, not here.
					var apiErrors = document.Descendants("error")
						.Select(element => new CalendarResourceApiError
						{
							ErrorCode = int.Parse(element.Attribute("errorCode").Value),
							InvalidInput = element.Attribute("invalidInput").Value,
							Reason = element.Attribute("reason").Value,
						});
					throw new CalendarResourceApiException(apiErrors);
				}
				else
				{
					// This covers a 400 response without the domain error document, including a
					// body that did not parse.
					throw new HttpResponseMessageException(result);
				}
			}

			private HttpResponseMessage PerformRequest(string requestUri)
			{
				var request = new HttpRequestMessage { RequestUri = new Uri(requestUri) };
				// This blocks until the response arrives. ConfigureAwait(false) keeps the
				// continuation off the caller's synchronization context, so the blocking wait
				// cannot deadlock on it.
				return HttpClient.SendAsync(request).ConfigureAwait(false).GetAwaiter().GetResult();
			}

			private static XDocument LoadDocument(Stream stream)
			{
				try
				{
					return XDocument.Load(stream);
				}
				catch (System.Xml.XmlException)
				{
					// This could have been a 200 response that wasn't actually the results we wanted,
					// or a 400 response that contained unexpected data.
					return null;
				}
			}

			private class ResourcesPageResult
			{
				public IEnumerable<GoogleAppsResource> Resources { get; set; }
				public string NextUri { get; set; }
			}
		}
	}
}
