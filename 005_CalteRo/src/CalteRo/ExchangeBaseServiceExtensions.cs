using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.Security;
using Tallerel.Utils;

namespace CalteRo
{
    public static class ExchangeBaseServiceExtensions
    {
        private const string UnimportantEmailAddress = "foo@foo.org";
        /// <summary>
        /// A fixed EntryId whose only role is to make ConvertId fail with ErrorInvalidIdMalformed
        /// once the request is authenticated.
        /// </summary>
        private static readonly AlternateId UnimportantEntryId = new AlternateId(IdFormat.EntryId, "AAAAAOBq8wR3wetIjvsCpK+kyIAHANGSN8py+TZLuIIoyRzVNR4AAAAAAQ0AANGSN8py+TZLuIIoyRzVNR4AADJybwwAAA==",
                UnimportantEmailAddress);

        /// <summary>
        /// Tests whether an Exchange service is properly connecting to the Exchange server, configuration and credentials
        /// are valid (including impersonation credentials) and whether the service has permission to use the API
        /// interface it is intended to use.
        /// </summary>
        public static void TestConnectivity(this ExchangeBaseService service)
        {
            bool isOAuth = service.Credentials is OAuthCredentials;

            // With OAuth the probe runs while impersonating the placeholder address, and the
            // impersonation is reverted on dispose. Otherwise a no-op disposable keeps the same
            // using shape.
            using (isOAuth ? (IDisposable)service.Impersonate(UnimportantEmailAddress) : new Disposable(() => { }))
            {
                try
                {
                    // This function call always throws ServiceResponseException because the parameter is obviously invalid
                    // but as a side-effect fails if authentication doesn't work
                    service.ConvertId(UnimportantEntryId, IdFormat.HexEntryId);
                }
                catch (ServiceResponseException serviceException)
                {
                    // This is the expected exception it signals successfully connecting and authenticating
                    if (serviceException.ErrorCode != ServiceError.ErrorInvalidIdMalformed)
                        throw;
                }
            }

        }

        /// <summary>
        /// Retrieves an identifier from <see cref="ExchangeService.Credentials"/>.
        /// 
        /// This function supports <see cref="WebCredentials"/> and <see cref="OAuthCredentials"/>, otherwise returns <c>null</c>.
        /// </summary>
        public static string GetServiceIdentifier(this ExchangeBaseService service)
        {
            var webCredentials = service.Credentials as WebCredentials;
            if (webCredentials != null)
            {
                var networkCredentials = webCredentials.Credentials as System.Net.NetworkCredential;
                if (networkCredentials != null)
                    return networkCredentials.UserName;
            }

            var oauthCredentials = service.Credentials as OAuthCredentials;
            if (oauthCredentials != null)
            {
                // Reads the private "token" field through reflection. The value is split on a
                // space, and index 1 is taken as the token; a value without a space throws
                // IndexOutOfRangeException.
                var tokenField = oauthCredentials.GetType().GetField("token", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                var headerValue = (string) tokenField.GetValue(oauthCredentials);
                var tokenValue = headerValue.Split(new[] {' '})[1];

                JsonWebToken jsonToken;
                JsonWebToken.TryParse(tokenValue, out jsonToken);
                // Returns the "appid" claim, so every service using the same application shares
                // one throttler key.
                return (string) jsonToken.Payload["appid"];
            }
            return null;
        }

        /// <summary>
        /// Impersonate a user and return a disposable scope that reverts the impersonation when disposed.
        /// </summary>
        public static Impersonation Impersonate(this ExchangeBaseService service, ImpersonatedUserId impersonatedUserId)
        {
            if (impersonatedUserId == null)
                throw new ArgumentNullException(nameof(impersonatedUserId));
            return new Impersonation(service, impersonatedUserId);
        }

        /// <summary>
        /// Impersonate a user by SMTP address and return a disposable scope that reverts the impersonation when disposed.
        /// </summary>
        public static Impersonation Impersonate(this ExchangeBaseService service, string smtpAddress)
        {
            if (smtpAddress == null)
                throw new ArgumentNullException(nameof(smtpAddress));
            // Null is checked first so it raises ArgumentNullException rather than the format
            // error.
            if (!EmailValidator.Default.IsValidEmail(smtpAddress))
                throw new ArgumentException($"Expected to be an SMTP address: {smtpAddress}", nameof(smtpAddress));
            return Impersonate(service, new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpAddress));
        }

        /// <summary>
        /// Impersonate a user by email address and return a disposable scope that reverts the impersonation when disposed.
        /// </summary>
        public static Impersonation Impersonate(this ExchangeBaseService service, EmailAddress impersonationAddress)
        {
            if (impersonationAddress == null)
                throw new ArgumentNullException(nameof(impersonationAddress));

            var impersonateSmtpAddress = impersonationAddress.Address;
            // A null RoutingType counts as SMTP. This check throws only for a non-SMTP routing
            // type with an invalid address, and the string overload validates the address again.
            if ((impersonationAddress.RoutingType ?? "SMTP")
                != "SMTP" && !EmailValidator.Default.IsValidEmail(impersonateSmtpAddress))
                throw new ArgumentException($"Expected address to be an SMTP address: {impersonationAddress.Address}");

            return Impersonate(service, impersonateSmtpAddress);
        }

        public static IEnumerable<AppointmentBase> FindAppointments(this ExchangeBaseService service, FolderId folderId, DateTime start, DateTime end)
        {
            return FindAppointments(service, folderId, start, end,
                new PropertySet(BasePropertySet.FirstClassProperties));
        }

        public static IEnumerable<AppointmentBase> FindAppointments(this ExchangeBaseService service, FolderId folderId, DateTime start, DateTime end, PropertySet propertySet)
        {
            // Each sub-period is at most 2 * 364, so every CalendarView stays within a single
            // request's span.
            var subPeriods = new DateTimeRange(start, end).Split(2 * 364);

            var result = new List<AppointmentBase>();

            foreach (var subPeriod in subPeriods)
            {
                // Start and End are always requested, because End is needed for the boundary
                // filter below.
                var propSet = new PropertySet(propertySet.BasePropertySet)
                {
                    AppointmentSchema.Start,
                    AppointmentSchema.End                    
                };

                if (propertySet.Any())
                    propSet.AddRange(propertySet);

                var view = new Microsoft.Exchange.WebServices.Data.CalendarView(subPeriod.Start, subPeriod.End)
                {
                    PropertySet = propSet
                };

                var resultsPage = service.FindAppointments(folderId, view);

                // Drops appointments that end exactly at the window start, which a view includes
                // as touching. For example, a 09:00–10:00 meeting is dropped from a window that
                // starts at 10:00.
                result.AddRange(resultsPage.Where(appt => appt.End != subPeriod.Start));
            }

            // An appointment spanning two windows appears in both, so only the first copy by
            // UniqueId is kept. The result is not sorted.
            return result.DistinctBy(a => a.Id.UniqueId);
        }
    }
}
