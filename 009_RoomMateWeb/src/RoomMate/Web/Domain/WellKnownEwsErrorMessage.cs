using Microsoft.Exchange.WebServices.Data;

namespace RoomMate.Web.Domain
{
    // EWS response errors the application tells apart (ServiceErrorInterpretation.ServiceResponseError)
    public static class WellKnownEwsErrorMessage
    {
        /// <summary>
        /// Constants alias ServiceError members, so they compare directly with EWS error codes. The
        /// names here differ from some enum names.
        /// </summary>
        public const ServiceError NonExistentMailbox = ServiceError.ErrorNonExistentMailbox;
        public const ServiceError ErrorCannotBeDeleted = ServiceError.ErrorCannotDelete;
        // the server was reached but knows no such name
        public const ServiceError ExchangeServerNameNotFound = ServiceError.ErrorNameResolutionNoResults;
        // the request did not fit the schema of the server's EWS version
        public const ServiceError EwsVersionUnknown = ServiceError.ErrorSchemaValidation;
    }
}
