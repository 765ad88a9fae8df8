/*
 * Holds a tenant's Google Apps settings (principal email, service account email and key file
 * name), checks them against fixed rules, and builds the exchange service that talks to Google.
 * That service asks for credentials through GetAuthenticator. GetAuthenticator finds or creates
 * the tenant's AuthenticatorConfiguration in a static dictionary and syncs it with the current
 * settings. It then returns an initializer for the requested ApiScope, reusing a cached one where
 * it exists. A tenant's cached credentials are dropped when the tenant is evicted or when any of
 * its three credential settings change.
 */
namespace RoomMate.Web.DataSources.GoogleApps
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Security.Cryptography.X509Certificates;
	using ExchangeWebServicesAbstractions;
	using Google.Apis.Admin.Directory.directory_v1;
	using Google.Apis.Auth.OAuth2;
	using Google.Apis.Calendar.v3;
	using global::Google.Apis.Services;
	using SyreTor.Models;
	using RoomMate.Web.DataSources.Common;
	using RoomMate.Web.GoogleApps;
	using RoomMate.Web.Domain;
	using RoomMate.Web.Models;
	using RoomMate.Web.Tenancy;
	using FileSystemPath = Tallerel.IO.FileSystemPath;
	using GoogleAppsFunctions = Domain.GoogleAppsFunctions;

	public class GoogleAppsConfiguration : DataSourceConfiguration
	{
		/// <summary>
		/// Caches one client initializer per ApiScope for a single tenant. It is reached from
		/// several threads, so the cache is only touched under a lock on the dictionary.
		/// </summary>
		class AuthenticatorConfiguration
		{
			private readonly Dictionary<ApiScope, BaseClientService.Initializer> _scopedAuthenticators = new Dictionary<ApiScope, BaseClientService.Initializer>();

			public GoogleAppsConfiguration Configuration { get; private set; }
			public BaseClientService.Initializer GetAuthenticatorForScope(ApiScope scope)
			{
				lock (_scopedAuthenticators)
				{
					BaseClientService.Initializer authenticator;
					// Creation happens inside the lock, so concurrent callers for the same scope
					// build only one initializer. A null result, which means no key file is
					// configured, is cached too until Update clears the cache.
					if (!_scopedAuthenticators.TryGetValue(scope, out authenticator))
					{
						authenticator = CreateAuthenticator(scope);
						_scopedAuthenticators[scope] = authenticator;
					}
					return authenticator;
				}
			}

			public AuthenticatorConfiguration(GoogleAppsConfiguration configuration)
			{
				if (configuration == null) throw new ArgumentNullException("configuration");

				Configuration = configuration;
			}

			internal void Update(GoogleAppsConfiguration configuration)
			{
				if (configuration == null) throw new ArgumentNullException("configuration");

				// Only these three fields affect credentials, and they are compared ignoring case.
				// When any of them differs, the cache is cleared so the next request rebuilds
				// initializers from the new settings; otherwise the stored Configuration instance
				// is kept.
				if (!string.Equals(Configuration.PrincipalEmailAddress, configuration.PrincipalEmailAddress, StringComparison.OrdinalIgnoreCase) ||
					!string.Equals(Configuration.ServiceAccountEmailAddress, configuration.ServiceAccountEmailAddress, StringComparison.OrdinalIgnoreCase) ||
					!string.Equals(Configuration.PrivateKeyFileName, configuration.PrivateKeyFileName, StringComparison.OrdinalIgnoreCase))
				{
					// The configuration has changed somehow. Update the config and evict existing authenticators
					Configuration = configuration;
					lock (_scopedAuthenticators)
					{
						_scopedAuthenticators.Clear();
					}
				}
			}

			private BaseClientService.Initializer CreateAuthenticator(ApiScope scope)
			{
                string relativeKeyPath = Configuration.PrivateKeyFileName;
                // Without a key file name this returns null rather than throwing, and callers
                // receive a null initializer.
                if (string.IsNullOrEmpty(relativeKeyPath))
					return null;

                // The stored file name is relative and is resolved through the tenant's file path
                // before the existence check.
                Tallerel.IO.FilePath privateKeyPath = new Tallerel.IO.FilePath((string)Configuration.Tenant.GetFilePath(relativeKeyPath));
                if (!privateKeyPath.Exists)
					throw new FileNotFoundException("The path to the configured private key file does not exist.");

				// A JSON key file yields a credential scoped to the single requested scope that
				// impersonates the principal. Any other file is loaded as a certificate, and the
				// service account email is used as the issuer.
				if (GoogleAppsFunctions.IsJsonCertificate(privateKeyPath))
				{
					GoogleCredential credential = GoogleCredential.FromFile((string)privateKeyPath)
						.CreateScoped(GetScopeFor(scope).ToEnumerable())
						.CreateWithUser(Configuration.PrincipalEmailAddress);
					return new BaseClientService.Initializer { HttpClientInitializer = credential };
				}

				X509Certificate2 certificate;
				if (!GoogleAppsFunctions.TryCreateCertificateFromPrivateKey(privateKeyPath, out certificate))
					throw new InvalidOperationException("Was unable to to create certificate from private key file:" + privateKeyPath.FileName);

				var initializer = new ServiceAccountCredential.Initializer(Configuration.ServiceAccountEmailAddress)
				{
					Scopes = GetScopeFor(scope).ToEnumerable(),
					User = Configuration.PrincipalEmailAddress
				}.FromCertificate(certificate);

				var credential2 = new ServiceAccountCredential(initializer);

				return new BaseClientService.Initializer
				{
					HttpClientInitializer = credential2
				};
			}

			/// <summary>
			/// Maps each ApiScope to its OAuth scope string; any other value throws
			/// NotSupportedException.
			/// </summary>
			private string GetScopeFor(ApiScope scope)
			{
				switch(scope)
				{
					case ApiScope.CalendarApi:
						return CalendarService.Scope.Calendar;
					case ApiScope.LegacyResourceApi:
						return "https://apps-apis.google.com/a/feeds/calendar/resource/";
					case ApiScope.DirectoryResourceApi:
						return DirectoryService.Scope.AdminDirectoryResourceCalendarReadonly;
					default:
						throw new NotSupportedException("Scope is not supported: " + scope);
				}
			}
		}

		/// <summary>
		/// This is static, so all configuration instances for one tenant share one authenticator
		/// cache.
		/// </summary>
		private static readonly ConcurrentDictionary<Tenant, AuthenticatorConfiguration> _tenantAuthentication = new ConcurrentDictionary<Tenant, AuthenticatorConfiguration>();
		private static readonly Dictionary<Predicate<GoogleAppsConfiguration>, string> validationRules;

		static GoogleAppsConfiguration()
		{
			validationRules = CreateValidationRules();

			// Removes an evicted tenant's cached authenticators so they are not reused.
			Tenant.EvictingTenant += (sender, args) => _tenantAuthentication.TryRemove(args.Tenant, out _);
		}

		private static Dictionary<Predicate<GoogleAppsConfiguration>, string> CreateValidationRules()
		{
			return new Dictionary<Predicate<GoogleAppsConfiguration>, string>
			{
				{ x => !string.IsNullOrEmpty(x.PrincipalEmailAddress), "Please specify a the email address of the Google Apps account you wish to impersonate" },
				{ x => !string.IsNullOrEmpty(x.ServiceAccountEmailAddress), "Please specify the email address of the Google Apps service account" },
			};
		}

		public GoogleAppsConfiguration(Tenant tenant) : base(tenant)
		{
		}

		public string PrincipalEmailAddress { get; set; }

		public string ServiceAccountEmailAddress { get; set; }

		public string PrivateKeyFileName { get; set; }

		public string Domain
		{
			get
			{
				// The domain is the text after the first '@'. For a 9-character value with '@' at
				// index 4, atIndex is 5 and the last 4 characters are returned. With no '@',
				// IndexOf gives -1 and atIndex is 0. With a trailing '@', atIndex equals the
				// length. Both of those cases return "".
				string value = PrincipalEmailAddress ?? "";
				int atIndex = value.IndexOf('@') + 1;
				if (atIndex > 0 && atIndex < value.Length)
				{
					return value.Substring(atIndex);
				}
				return "";
			}
		}

		public override string Principal { get { return PrincipalEmailAddress; } }

		/// <summary>
		/// Only the two email rules are checked; the key file name is not part of validation.
		/// </summary>
		public override bool IsValid { get { return validationRules.Keys.All(predicate => predicate(this)); } }

		public override DataSourceConfiguration GetTrialDefaults()
		{
			return new GoogleAppsConfiguration(Tenant)
			{
				ServiceAccountEmailAddress = "your_service_account@developer.gserviceaccount.com",
				PrincipalEmailAddress = "account@yourdomain.com",
			};
		}

		/// <summary>
		/// Returns the message of every failed rule, so an empty array means the configuration is
		/// valid.
		/// </summary>
		public override string[] GetValidationErrors()
		{
			List<string> result = new List<string>();
			foreach (var validation in validationRules)
			{
				if (!validation.Key(this))
				{
					result.Add(validation.Value);
				}
			}
			return result.ToArray();
		}

		public override DataSourceFeatureSupport GetFeatureSupport(DataSourceFeature feature)
		{
			switch (feature)
			{
				case DataSourceFeature.MeetingInformation:
				case DataSourceFeature.Interactivity:
				// Every feature not listed here reports NotSupported.
				case DataSourceFeature.AutoRoomDiscovery: // rooms come only from the calendar resources (GetRooms -> ConvertToRoom)
					return DataSourceFeatureSupport.Supported;
			}

			return DataSourceFeatureSupport.NotSupported;
		}

	    public override IEnumerable<Uri> GetServiceUris()
	    {
	        return new[]
	        {
	            new Uri("https://accounts.google.com"),
                new Uri("https://www.googleapis.com"),
                new Uri("https://apps-apis.google.com"), 
	        };
	    }

	    /// <summary>
	    /// Copies the three credential settings back into the raw configuration for storage.
	    /// </summary>
	    internal override void Update(RawConfiguration configuration)
		{
			configuration.PrivateKeyFileName = PrivateKeyFileName;
			configuration.PrincipalEmailAddress = PrincipalEmailAddress;
			configuration.ServiceAccountEmailAddress = ServiceAccountEmailAddress;
		}

		protected override ExchangeBaseService CreateServiceImpl(ServiceScope scope)
		{
			return CreateGoogleAppsExchangeService();
		}

		private GoogleAppsExchangeService CreateGoogleAppsExchangeService()
		{
			// The lambda captures this instance, and each authenticator request goes through
			// GetAuthenticator, so the cache is checked against these settings on every call.
			return new GoogleAppsExchangeService(scope => GetAuthenticator(scope, this), Tenant, PrincipalEmailAddress);
		}

		private static BaseClientService.Initializer GetAuthenticator(ApiScope scope, GoogleAppsConfiguration configuration)
		{
			// The factory runs only when the tenant has no entry yet. Update then compares the
			// stored settings with this configuration, so a later instance with changed
			// credentials evicts the stale initializers.
			var authConfig = _tenantAuthentication.GetOrAdd(configuration.Tenant, t => new AuthenticatorConfiguration(configuration));
			authConfig.Update(configuration);

			return authConfig.GetAuthenticatorForScope(scope);
		}
	}
}
