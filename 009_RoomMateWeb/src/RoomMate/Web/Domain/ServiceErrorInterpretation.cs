/*
 * Turns an exception raised while calling a data source's web services into a category, a
 * user-facing message, the raw message and some flags. The constructor tests the exception type in
 * a fixed order and hands it to one of the Interpret helpers. Web and HTTP exceptions both end in
 * InterpretStatusCode, which maps status codes through three static lists. RequestFailed separates
 * URL and ServiceRequestException failures from every other case, and Interpret is a shortcut that
 * returns only the friendly message.
 */
using Microsoft.Exchange.WebServices.Data;

using SyreTor;

using RoomMate.Web.DataSources.Common;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace RoomMate.Web.Domain
{
    public partial class ServiceErrorInterpretation
    {
        /// <summary>
        /// 404 and 405 map to NotFound and 401 maps to AuthenticationFailed; InterpretStatusCode
        /// resolves 403 according to the data source and the message.
        /// </summary>
        private static readonly List<HttpStatusCode> _urlNotInvalid =
            new List<HttpStatusCode> {HttpStatusCode.NotFound, HttpStatusCode.MethodNotAllowed};

        private static readonly List<HttpStatusCode> _usernamePasswordInvalid =
            new List<HttpStatusCode> {HttpStatusCode.Unauthorized};

        private static readonly List<HttpStatusCode> _serverRefused = new List<HttpStatusCode> {HttpStatusCode.Forbidden};

        public ServiceErrorInterpretation(Exception ex, IDataSource dataSource)
        {
            // These defaults stay unless a branch changes them. WebExceptionStatus remains
            // UnknownError unless InterpretWebException sees a non-Success status, and
            // RequestFailed remains true only for the first two branches.
            WebExceptionStatus = WebExceptionStatus.UnknownError;
            RequestFailed = true;

            if (ex is UriFormatException uriFormatException)
            {
                ErrorType = ServiceErrorType.InvalidUrl;
                FriendlyErrorMessage = "The specified Url is invalid. Please verify that the Url is correct.";
                ExceptionMessage = ex.Message;
                return;
            }

            // Handled while RequestFailed is still true, so ResponseFailed is false for it.
            if (ex is ServiceRequestException serviceRequestException)
            {
                InterpretServiceRequestException(serviceRequestException, dataSource);
                return;
            }

            // From here on, every exception, including unrecognised ones, counts as a response
            // failure.
            RequestFailed = false;

            if (ex is ServiceResponseException serviceResponseException)
            {
                InterpretServiceResponseException(serviceResponseException);
                return;
            }

            if (ex is ServiceXmlDeserializationException serviceXmlDeserializationException)
            {
                ErrorType = ServiceErrorType.InvalidFormat;
                ExceptionMessage = ex.Message;
                FriendlyErrorMessage = "The server responded, however the response was not in a correct format.";
                return;
            }

            if (ex is WebException webException)
            {
                InterpretWebException(webException, webException.Message, dataSource);
                return;
            }

            if (ex is HttpResponseMessageException httpResponse)
            {
                InterpretHttpResponseMessageException(httpResponse, dataSource);
                return;
            }

            // Fallback for any other exception type: its message is embedded in the friendly text
            // as well as kept raw.
            ErrorType = ServiceErrorType.Unknown;
            FriendlyErrorMessage = "An unexpected error occurred while attempting to contact " + dataSource.ProductName +
                                    " Web Services: " + ex.Message;
            ExceptionMessage = ex.Message;
        }

        public ServiceErrorType ErrorType { get; private set; }

        public string FriendlyErrorMessage { get; private set; }

        public string ExceptionMessage { get; private set; }

        public bool RequestFailed { get; private set; }

        public bool ResponseFailed => !RequestFailed;

        public bool IsRecoverable { get; private set; }

        public ServiceError ServiceResponseError { get; private set; }

        public WebExceptionStatus WebExceptionStatus { get; private set; }

        public static string Interpret(Exception ex, IDataSource dataSource)
        {
            // Builds a full interpretation and discards everything but the friendly message.
            return new ServiceErrorInterpretation(ex, dataSource).FriendlyErrorMessage;
        }

        private void InterpretServiceResponseException(ServiceResponseException exception)
        {
            IsRecoverable = exception.IsPotentiallyRecoverable();
            ExceptionMessage = exception.Message;

            ServiceError error = exception.ErrorCode;
            ServiceResponseError = error;

            // ErrorTokenSerializationDenied is the only code reported as AuthenticationFailed. The
            // listed impersonation, schema, access and identity codes become AuthorizationFailed,
            // and any other code is FailedAction with the exception's own message.
            if (error == ServiceError.ErrorTokenSerializationDenied)
            {
                ErrorType = ServiceErrorType.AuthenticationFailed;
                FriendlyErrorMessage = "The requesting account does not have permission to serialize tokens. Please grant ms-Exch-EPI-TokenSerialization rights on the Client Access server.";
            }
            else if (error == ServiceError.ErrorImpersonationDenied || error == ServiceError.ErrorSchemaValidation)
            {
                ErrorType = ServiceErrorType.AuthorizationFailed;
                // Schema validation errors share this branch and the InsufficientPermission text
                // with impersonation denial.
                FriendlyErrorMessage = Constants.InsufficientPermission;
            }
            else if (error == ServiceError.ErrorImpersonateUserDenied || error == ServiceError.ErrorAccessDenied ||
                     error == ServiceError.ErrorNoSpeakerFoundForIdentity)
            {
                ErrorType = ServiceErrorType.AuthorizationFailed;
                FriendlyErrorMessage = "Your service account is not authorized to perform the requested operation.";
            }
            else
            {
                ErrorType = ServiceErrorType.FailedAction;
                FriendlyErrorMessage = exception.Message;
            }
        }

        private void InterpretWebException(WebException exception, string serviceRequestExceptionMessage,
            IDataSource dataSource)
        {
            // From the constructor this is webException.Message, so ExceptionMessage and the
            // message used for the status-code checks are the same text.
            ExceptionMessage = serviceRequestExceptionMessage;

            if (exception.Status != WebExceptionStatus.Success)
            {
                WebExceptionStatus = exception.Status;
            }

            // Without an HTTP response there is no status code, so only DNS failure and refused
            // connection get specific categories. Other statuses become Unknown and keep the
            // exception's own message.
            if (!(exception.Response is HttpWebResponse response))
            {
                if (exception.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    ErrorType = ServiceErrorType.ServerResolutionFailed;
                    FriendlyErrorMessage = "There doesn't seem to be a remote server of that name.  Please verify that the Url is correct.";
                    return;
                }
                else if (exception.Status == WebExceptionStatus.ConnectFailure)
                {
                    ErrorType = ServiceErrorType.ServerRefused;
                    FriendlyErrorMessage = "The remote server refused the connection. Please verify that the Url and/or port number is correct.";
                    return;
                }

                ErrorType = ServiceErrorType.Unknown;
                FriendlyErrorMessage = exception.Message;
                return;
            }

            HttpStatusCode statusCode = response.StatusCode;

            if (statusCode == HttpStatusCode.NotFound && dataSource.DisplayName == "Exchange")
            {
                // Exchange responds to an unknown user email with 404, whereas most often this is 401

                var casErrorHeader = response.Headers["X-CasErrorCode"];

                // Example: Exchange returns 404 with X-CasErrorCode DomainNotFound, the code is
                // rewritten to 401, and the result is AuthenticationFailed instead of NotFound.
                // Other 404s from Exchange stay NotFound.
                if (casErrorHeader == "UserNotFound" || casErrorHeader == "DomainNotFound")
                {
                    statusCode = HttpStatusCode.Unauthorized;
                }
            }

            // The response URI is passed so that the Booking branch can inspect the called action.
            InterpretStatusCode(statusCode, response.ResponseUri, serviceRequestExceptionMessage, dataSource);
        }

        private void InterpretHttpResponseMessageException(
            HttpResponseMessageException httpResponseMessageException, IDataSource dataSource)
        {
            // Reuses the status-code mapping with the exception's own status, response URI and
            // message, without the Exchange 404 rewrite.
            InterpretStatusCode(httpResponseMessageException.StatusCode, httpResponseMessageException.ResponseUri,
                httpResponseMessageException.Message, dataSource);
        }

        private void InterpretStatusCode(HttpStatusCode statusCode, Uri responseUri, string serviceRequestExceptionMessage,
            IDataSource dataSource)
        {
            // Branch order matters: a 403 from Exchange, or a 403 with an empty message from any
            // source, is ServerRefused before the Booking check is reached. A Booking 403 with a
            // message reaches the third branch and is AuthenticationFailed only when the URI's
            // last segment is Authenticate; any other 403 falls to Unknown.
            if (_urlNotInvalid.Contains(statusCode))
            {
                ErrorType = ServiceErrorType.NotFound;
                FriendlyErrorMessage = "The server responded, however " + dataSource.ProductName +
                                        " Web Services could not be found at the specified Url. Please verify that the Url is correct.";
            }
            else if (_serverRefused.Contains(statusCode) &&
                     (dataSource.DisplayName == "Exchange" ||
                      string.IsNullOrEmpty(serviceRequestExceptionMessage)))
            {
                ErrorType = ServiceErrorType.ServerRefused;
                FriendlyErrorMessage = "The server refused the connection. Please verify that the Url is correct.";
            }
            else if (_usernamePasswordInvalid.Contains(statusCode) ||
                    (_serverRefused.Contains(statusCode) && // Occurs when the service account has not been confirmed
                     dataSource.DisplayName == "Booking" &&
                     GetBookingApiAction(responseUri).Equals("Authenticate", StringComparison.OrdinalIgnoreCase)))
            {
                ErrorType = ServiceErrorType.AuthenticationFailed;
                FriendlyErrorMessage = "The specified " + dataSource.ProductName +
                                        " Web Services account could not be authenticated by the service. Please verify your username and password.";
            }
            else
            {
                ErrorType = ServiceErrorType.Unknown;
                // Example: a 500 yields "...HTTP status code: InternalServerError (500). ", with
                // the exception message appended when one is present.
                var statusCodeNumericCode = (int)statusCode;

                var msg = $"Connecting to {dataSource.ProductName} Web Services failed. The server returned the following HTTP status code: " +
                          $"{statusCode} ({statusCodeNumericCode}). ";

                if (!string.IsNullOrEmpty(serviceRequestExceptionMessage))
                {
                    msg += @". And the following message: " + serviceRequestExceptionMessage;
                }

                FriendlyErrorMessage = msg;
            }
        }

        /// <summary>
        /// Returns the last path segment, such as "Authenticate" for /api/Authenticate. A trailing
        /// slash stays in the segment, so "Authenticate/" does not match the check above.
        /// </summary>
        private static string GetBookingApiAction(Uri uri)
        {
            return uri.Segments.LastOrDefault() ?? string.Empty;
        }
    }
}
