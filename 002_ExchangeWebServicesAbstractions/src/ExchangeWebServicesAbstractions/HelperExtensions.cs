using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using System.Text;
using ExchangeWebServicesAbstractions.Internal;
namespace ExchangeWebServicesAbstractions
{
    public static class HelperExtensions
    {
        #region Error messages

        /// <summary>
        /// Only these five codes have friendly text; any other code is described by its enum name.
        /// </summary>
        private readonly static Dictionary<ServiceError, string> ErrorMessages = new Dictionary<ServiceError, string>
        {
            { ServiceError.ErrorMailRecipientNotFound, "The SMTP address has no mailbox associated with it." },
            { ServiceError.ErrorItemNotFound, "The specified object was not found in the store." },
            { ServiceError.ErrorAccessDenied, "Access is denied. Check credentials and try again." },
            { ServiceError.ErrorCreateItemAccessDenied, "Unable to create item. The user account does not have the right to create items." },
            { ServiceError.ErrorCannotDelete, "Object cannot be deleted." }
        };

        #endregion

        /// <summary>
        /// Wraps an error into a service response exception.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <param name="errorMessage">Optional error message, otherwise it will be determined automatically using 'ErrorMessages' dictionary, or by just using the ToString() of the error.</param>
        /// <returns>
        /// The exception.
        /// </returns>
        /// <remarks>
        /// This method is used by IExchangeServiceWrapper because the framework
        /// do not have a direct and easy way to create a service response exception from error codes.
        /// </remarks>
        public static ServiceResponseException WrapAsServiceResponseException(
            this ServiceError error, string errorMessage = null)
        {
            // An explicit message, even an empty one, wins. Otherwise the table is consulted, and
            // a miss falls back to the enum name, so ServiceError.ErrorCannotDelete yields "Object
            // cannot be deleted."
            if (errorMessage == null && !ErrorMessages.TryGetValue(error, out errorMessage)){
                errorMessage = error.ToString();
            }

            var xmlPrototype = new { error = error, message = errorMessage };

            // The fault details type is resolved by name from the EWS assembly rather than
            // referenced directly; GetType returns null if no type has that name.
            Type soapFaultDetailsType = typeof(ServiceResponseException).Assembly
                .GetType("Microsoft.Exchange.WebServices.Data.SoapFaultDetails");

            // Each object wraps the previous one: the fault details go into a ServiceResponse,
            // which goes into the exception returned to the caller.
            object soapFaultDetailsInstance = (object)new TypeFactory(soapFaultDetailsType).CreateFromPrototype(xmlPrototype);
            var responseInstance = TypeFactory.CreateInstance<ServiceResponse>(soapFaultDetailsInstance);
            var result = TypeFactory.CreateInstance<ServiceResponseException>(responseInstance);

            return result;
        }


        /// <summary>
        /// Gets a debug string representing the value of a ServiceId.
        /// </summary>
        public static string ToDebugString(this ServiceId id)
        {
            var sb = new StringBuilder();

            // Plain IDs render as their UniqueId only, while occurrence IDs add the type name and
            // index. A null id takes the first branch and throws there.
            if (id is AppointmentOccurrenceId == false)
            {
                sb.Append(id.UniqueId);
            }
            else
            {
                var occId = (AppointmentOccurrenceId)id;

                sb.Append(id.GetType().Name);
                sb.Append(": " + id.UniqueId);
                sb.Append(" (Occurence index: " + occId.OccurrenceIndex + ")");
            }

            return sb.ToString();
        }

        public static void CopyPropertiesTo(this AutodiscoverService service, AutodiscoverService other)
        {
            new AutodiscoverServiceWrapper(service).CopyPropertiesTo(new AutodiscoverServiceWrapper(other));
        }

        public static void CopyPropertiesTo(this AutodiscoverServiceBase service, AutodiscoverServiceBase other)
        {
            other.UseDefaultCredentials = service.UseDefaultCredentials;
            // A null source credential leaves the target's existing credentials in place.
            if (service.Credentials != null)
                other.Credentials = service.Credentials;
            
            // Reference-type settings such as the cookie container and callbacks are shared with
            // the source, not cloned.
            other.CookieContainer = service.CookieContainer;
            other.AcceptGzipEncoding = service.AcceptGzipEncoding;
            other.ClientRequestId = service.ClientRequestId;
            other.ConnectionGroupName = service.ConnectionGroupName;
            other.Domain = service.Domain;
            other.EnableScpLookup = service.EnableScpLookup;
            other.GetScpUrlsForDomainCallback = service.GetScpUrlsForDomainCallback;
            other.KeepAlive = service.KeepAlive;
            other.PreAuthenticate = service.PreAuthenticate;
            other.RedirectionUrlValidationCallback = service.RedirectionUrlValidationCallback;
            other.SendClientLatencies = service.SendClientLatencies;
            
            other.Timeout = service.Timeout;
            other.TraceFlags = service.TraceFlags;
            // Required to be set in this order. Fx will not enable Trace if setting order is reversed.
            var enableTrace = service.TraceEnabled;
            other.TraceListener = service.TraceListener;
            other.TraceEnabled = enableTrace;

            other.Url = service.Url;
            other.WebProxy = service.WebProxy;

            // Headers are merged by key: matching keys are overwritten, and headers present only
            // on the target are kept.
            foreach (var kvp in service.HttpHeaders)
            {
                other.HttpHeaders[kvp.Key] = kvp.Value;
            }

            foreach (var kvp in service.HttpResponseHeaders)
            {
                other.HttpResponseHeaders[kvp.Key] = kvp.Value;
            }
        }

        public static void CopyPropertiesTo(this ExchangeBaseService service, ExchangeService nativeService)
        {
            // The cast pins overload resolution to the ExchangeBaseService-to-ExchangeBaseService
            // copy, so both sides go through the same property list.
            service.CopyPropertiesTo((ExchangeBaseService)new ExchangeServiceWrapper(nativeService));
        }

        public static void CopyPropertiesTo(this ExchangeService nativeService, ExchangeService other)
        {
            new ExchangeServiceWrapper(nativeService).CopyPropertiesTo((ExchangeBaseService)new ExchangeServiceWrapper(other));
        }

        public static void CopyPropertiesTo(this ExchangeBaseService service, ExchangeBaseService other)
        {
            other.UseDefaultCredentials = service.UseDefaultCredentials;

            if (service.Credentials != null)
                other.Credentials = service.Credentials;
            
            other.CookieContainer = service.CookieContainer;
            other.ConnectionGroupName = service.ConnectionGroupName;
            other.ImpersonatedUserId = service.ImpersonatedUserId;
            other.KeepAlive = service.KeepAlive; 
            other.PreAuthenticate = service.PreAuthenticate;
            other.Timeout = service.Timeout;
            other.TraceFlags = service.TraceFlags;

            var enableTrace = service.TraceEnabled;
            // Required to be set in this order. Fx will not enable Trace if setting order is reversed.
            other.TraceListener = service.TraceListener; 
            other.TraceEnabled = enableTrace;

            other.Url = service.Url;
            other.WebProxy = service.WebProxy;

            // This is the same merge by key as the Autodiscover copy, but response headers are not
            // copied here.
            foreach (var kvp in service.HttpHeaders)
            {
                other.HttpHeaders[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// Closes the connection, swallowing any errors such as if the connection is closed already.
        /// </summary>
        /// <param name="connection"></param>
        public static void CloseSafely(this StreamingSubscriptionConnectionBase connection)
        {
            // Any exception is swallowed, including the NullReferenceException from a null
            // connection.
            try
            {
                connection.Close();
            }
            catch { }
        }

        /// <summary>
        /// Gets a streaming subscription using the subscription ID.
        /// </summary>
        /// <param name="service">Handles to the service interface provided by the Microsoft Exchange server.</param>
        /// <param name="subscriptionId">The Subscription Id that belongs to the connection.</param>
        /// <returns>The streaming subscription.</returns>
        public static StreamingSubscriptionBase GetStreamingSubscriptionById(this ExchangeBaseService service, string subscriptionId)
        {
            if (subscriptionId == null) throw new ArgumentNullException("subscriptionId");
            
            var wrappedService = service as IExchangeServiceWrapper;
            // A null service also lands here, raising InvalidOperationException rather than
            // ArgumentNullException.
            if (!(service is IExchangeServiceWrapper)) throw new InvalidOperationException("This extension methods is only available to IExchangeServiceWrapper implementations.");
            return wrappedService.GetStreamingSubscriptionById(subscriptionId);
        }
        
        /// <summary>
        /// Converts an <see cref="ExchangeCredentials"/> instance to the built-in .NET and lightweight <see cref="ICredentials"/> interface.
        /// </summary>
        /// <param name="exchangeCredentials"></param>
        /// <returns></returns>
        public static ICredentials ToFrameworkCredentials(this ExchangeCredentials exchangeCredentials)
        {
            // Null input and credential types other than WebCredentials both produce null.
            ICredentials result = null;
            WebCredentials webcredentials = exchangeCredentials as WebCredentials;
            if (webcredentials != null)
            {
                result = webcredentials.Credentials;
            }
            
            return result;
        }
        
        public static IEnumerable<PersonaBase> OfPersonaType(this FindPeopleResultsBase results, PersonaType personaType)
        {
            // Iteration is deferred, so a null results argument throws only once the sequence is
            // enumerated.
            foreach (var persona in results.Personas)
            {
                PersonaType p;
                // Parsing ignores case, and a numeric string parses to that number even when it
                // names no defined member.
                if (!Enum.TryParse(persona.PersonaType, true,out p))
                {
                    // Unknown persona types are interpreted as PersonaType.Unknown.
                    p = PersonaType.Unknown;
                }
                
                if (p == personaType)
                    yield return persona;
            }
        }
        
        public static ICredentials GetServiceCredentials(this IExchangeServiceBase service) 
        {
            // Returns null when the service has no credentials or they are not WebCredentials.
            return service.Credentials.ToFrameworkCredentials();
        }
    }
}
