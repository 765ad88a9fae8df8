/*
 * Sets credentials on EWS services: either plain network credentials from user name, password and
 * domain, or an OAuth bearer token obtained through ADAL with a certificate client assertion.
 * Authentication contexts are cached per client id and reused while the relevant configuration
 * fields match; otherwise a new context, with its own token cache over the shared storage,
 * replaces the old one. Token acquisition blocks, retrying with the server's Retry-After delay
 * when throttled or temporarily unavailable, and turns unauthorized and bad-request failures into
 * exceptions with setup guidance.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Tallerel;
using CalteRo.Ews;

namespace CalteRo
{
    public static class ExchangeOnlineExtensions
    {
        private const string JwtBearerAssertionType = "urn:ietf:params:oauth:grant-type:jwt-bearer";

        /// <summary>
        /// (Re-)Sets the <see cref="ExchangeBaseService"/> Credential.
        /// </summary>
        /// <param name="configuration"></param>
        public static void WithCredentials(this ExchangeWebServicesAbstractions.ExchangeBaseService service, EwsConfiguration configuration)
        {
            // The OAuth path fetches a token during this call, and the credentials carry that
            // token string.
            if (configuration.UseOAuth)
            {
                service.Credentials = GetAdalCredentials(configuration);
                return;
            }

            service.Credentials = new NetworkCredential(configuration.UserName, configuration.Password, configuration.Domain);
        }
        /// <summary>
        /// (Re-)Sets the <see cref="ExchangeBaseService"/> Credential.
        /// </summary>
        /// <param name="service"></param>
        /// <param name="configuration"></param>
        public static void WithCredentials(this ExchangeServiceBase service, EwsConfiguration configuration)
        {
            if (configuration.UseOAuth)
            {
                service.Credentials = GetAdalCredentials(configuration);
                return;
            }

            service.Credentials = new NetworkCredential(configuration.UserName, configuration.Password, configuration.Domain);
        }

        /// <summary>
        /// Keyed by client id only, so two configurations that share a client id but differ in
        /// tenant or certificate replace each other's entry on every switch.
        /// </summary>
        private static readonly ConcurrentDictionary<string, AuthenticationContextWrapper> AuthContexts =
            new ConcurrentDictionary<string, AuthenticationContextWrapper>();

        private static void ValidateConfiguration(EwsConfiguration configuration)
        {
            // Checks that the certificate bytes, certificate password, client id and tenant id are
            // all present; the logged message reports whether the certificate and password are
            // empty, but not their contents.
            if (configuration.Certificate.Length == 0
                || string.IsNullOrWhiteSpace(configuration.CertificatePassword)
                || string.IsNullOrWhiteSpace(configuration.ClientId)
                || string.IsNullOrWhiteSpace(configuration.TenantId))
            {
                var msg =
                    $"Certificate empty: {configuration.Certificate.Length == 0}, Certificate password empty: {string.IsNullOrWhiteSpace(configuration.CertificatePassword)}, Client Id. {configuration.ClientId}, Tenant Id: {configuration.TenantId}";

                var ex = new ArgumentException(msg);
                Log.Error(UncategorizedLogEvents.Uncategorized_196, msg, ex);

                // Certificate problems get a message asking for a certificate, and other gaps get
                // the generic one; both wrap the logged ArgumentException.
                if (configuration.Certificate.Length == 0 || string.IsNullOrWhiteSpace(configuration.CertificatePassword))
                {
                    throw new Exception("Please generate a certificate and upload it to Azure AD", ex);
                }

                throw new Exception("Missing one or more fields. Please complete the configuration.", ex);
            }
        }

        private static AuthenticationContextWrapper GetAuthContextWrapper(EwsConfiguration configuration)
        {
            ValidateConfiguration(configuration);

            AuthenticationContextWrapper contextWrapper;
            // Reuse requires both an entry for the client id and a matching configuration; a
            // mismatch falls through and builds a fresh wrapper.
            if (AuthContexts.TryGetValue(configuration.ClientId, out contextWrapper) && contextWrapper.IsSameConfiguration(configuration))
            {
                return contextWrapper;
            }

            var newContextWrapper = new AuthenticationContextWrapper(configuration);
            // The update delegate ignores the old value, so the new wrapper always wins;
            // concurrent callers may each build one, and the last one stored stays.
            AuthContexts.AddOrUpdate(configuration.ClientId, newContextWrapper, (key, oldVal) => newContextWrapper);

            Log.Info(UncategorizedLogEvents.Uncategorized_195, "Added or updated AuthenticationContextWrapper for Client Id " + configuration.ClientId);

            return newContextWrapper;
        }

        private static ExchangeCredentials GetAdalCredentials(EwsConfiguration configuration)
        {
            var contextWrapper = GetAuthContextWrapper(configuration);

            // Retries starts at 10, is decremented after each failed attempt, and the loop runs
            // while it is at least 0, so at most 11 attempts are made; after the eleventh the
            // counter is -1 and the message reports 11.
            const int maxRetries = 10;
            var retries = maxRetries;
            bool shouldRetry;
            do
            {
                shouldRetry = false;

                TimeSpan? retryAfter;

                try
                {
                    var result = contextWrapper.Context.AcquireTokenAsync(ExchangeOnlineConstants.AdalResourceId, contextWrapper.Certificate).ConfigureAwait(false).GetAwaiter().GetResult();

                    Log.Info(UncategorizedLogEvents.Uncategorized_194, "EWS Online Access Token acquired.");

                    return new OAuthCredentials(result.AccessToken);
                }
                catch (AdalServiceException e)
                {
                    // When doing server side / background work we cannot prompt the user. Also we don't need to get authorization from an user.

                    retryAfter = HandleAdalServiceException(e);
                }

                // HandleAdalServiceException either returns a delay or throws, so reaching this
                // point after a failure always means sleeping and retrying.
                if (retryAfter.HasValue)
                {
                    Thread.Sleep((int)retryAfter.Value.TotalMilliseconds);
                    shouldRetry = true;
                }

                retries--;

            } while (shouldRetry && retries >= 0);

            throw new AdalServiceException("adal_auth_error", $"Unknown Authentication error while retrieving access token. Failed {maxRetries - retries} attempts before aborting.");
        }

        /// <summary>
        /// AdalServiceException doesn't always specify a specific error code. We need to check and see if there is
        /// an error code in the exception itself - with specific http status codes
        /// </summary>
        private static TimeSpan? HandleAdalServiceException(AdalServiceException e)
        {
            // For throttling, the delay is the Retry-After delta if given, else the time left
            // until its date (zero if that date has passed), else 3 seconds; a date 5 seconds
            // ahead sleeps about 5 seconds.
            if (e.StatusCode == 429 || e.ErrorCode == "temporarily_unavailable")
            {
                // Server is overloaded Back off - https://docs.microsoft.com/en-us/azure/architecture/best-practices/transient-faults
                var retryAfter = e.Headers.RetryAfter;
                var retryInSeconds = retryAfter?.Delta ??
                                     (retryAfter?.Date != null ? (retryAfter.Date.Value > DateTimeOffset.UtcNow ? retryAfter.Date.Value - DateTimeOffset.UtcNow : TimeSpan.Zero) : TimeSpan.FromSeconds(3));

                return retryInSeconds;
            }
            // Authentication failures are not retried; the new exception keeps the error code but
            // not the original exception, which is only logged.
            if (e.StatusCode == (int)HttpStatusCode.Unauthorized || e.ErrorCode == "invalid_client")
            {
                var msg = $"{(int)HttpStatusCode.Unauthorized}: Unauthorized. Please upload your Tallerel generated certificate to Azure.";
                Log.Error(UncategorizedLogEvents.Uncategorized_197, msg, e);

                throw new AdalServiceException(e.ErrorCode, msg);
            }
            if (e.StatusCode == (int)HttpStatusCode.BadRequest)
            {
                const string msg = "400: Not found. Invalid Client id or Directory id. Azure application was not found.";
                Log.Error(UncategorizedLogEvents.Uncategorized_198, msg, e);

                throw new AdalServiceException(e.ErrorCode, msg);
            }
            // Any other status is logged and rethrown, which also ends the retry loop.
            Log.Error(UncategorizedLogEvents.Uncategorized_377, "Error authenticating with Exchange online / Azure.", e);
            throw e; // Weird, not supported.
        }
    }

    public class AuthenticationContextWrapper
    {
        public AuthenticationContext Context { get; }
        public ClientAssertionCertificate Certificate { get; }
        public EwsConfiguration Configuration { get; }

        public AuthenticationContextWrapper(EwsConfiguration configuration)
        {
            // The authority URL is built by inserting the tenant id into the constant format.
            var authority = string.Format(CultureInfo.InvariantCulture, ExchangeOnlineConstants.AdalAuthorityFormat, configuration.TenantId);

            // MachineKeySet keeps the private key in the machine key store instead of the user
            // profile, and Exportable allows the key to be exported.
            const X509KeyStorageFlags flags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable;

            var cert = new X509Certificate2(configuration.Certificate, configuration.CertificatePassword, flags);

            Certificate = new ClientAssertionCertificate(configuration.ClientId, cert);

            // A new cache per wrapper still reloads any tokens already stored for this client id,
            // so replacing a wrapper keeps the cached tokens.
            var cache = new InMemoryTokenCache(configuration.ClientId);
            Context = new AuthenticationContext(authority, cache);

            Configuration = configuration;
        }

        public bool IsSameConfiguration(EwsConfiguration newConfig)
        {
            if (Configuration == null || Certificate == null)
            {
                return false;
            }
            // Only these five fields decide reuse: the certificate is compared byte by byte, while
            // user name, password and domain are ignored.
            if (Configuration.UseOAuth != newConfig.UseOAuth
                || Configuration.ClientId != newConfig.ClientId
                || Configuration.TenantId != newConfig.TenantId
                || Configuration.CertificatePassword != newConfig.CertificatePassword
                || !Configuration.Certificate.SequenceEqual(newConfig.Certificate))
            {
                return false;
            }

            return true;
        }
    }
}
