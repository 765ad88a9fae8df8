/*
 * Adds helpers that sort EWS exceptions for error handling and retry decisions. Each public method
 * tests the exception's runtime type with as-casts. It then reads the EWS error code, the
 * Autodiscover error code, or an HTTP response found by walking the InnerException chain for a
 * WebException. IsPotentiallyRecoverable splits into private overloads per exception type, which
 * combine transient server error codes with HTTP 503 and broken-connection web statuses.
 */
using System;
using System.Net;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace Microsoft.Exchange.WebServices.Data
{
    public static class ServiceResponseExceptionExtensions
    {
        /// <summary>
        /// Returns null, rather than throwing, for any other exception type and for a null
        /// exception, because the as-cast yields null.
        /// </summary>
        public static ServiceError? GetServiceError(this Exception exception)
        {
            ServiceResponseException serviceResponseException = exception as ServiceResponseException;
            if (serviceResponseException == null)
            {
                return null;
            }
            return serviceResponseException.ErrorCode;
        }

        /// <summary>
        /// Returns null when no WebException is in the chain or its Response is missing or is not
        /// an HttpWebResponse.
        /// </summary>
        public static HttpStatusCode? GetStatusCode(this ServiceResponseException exception)
        {
            if (GetInnerWebException(exception)?.Response is HttpWebResponse httpWebResponse)
                return httpWebResponse.StatusCode;

            return null;
        }

        /// <summary>
        /// Tries four sources in order: the EWS error code name, the Autodiscover error code name,
        /// the HTTP status name such as ServiceUnavailable, then the exception message. For
        /// example, a ServiceResponseException with ErrorServerBusy yields "ErrorServerBusy".
        /// </summary>
        public static String GetErrorDescription(this ServiceRemoteException exception)
        {
            ServiceResponseException serviceResponseException = exception as ServiceResponseException;
            if (serviceResponseException != null)
            {
                return serviceResponseException.ErrorCode.ToString();
            }

            AutodiscoverResponseException autodiscoverResponseException = exception as AutodiscoverResponseException;
            if (autodiscoverResponseException != null)
            {
                return autodiscoverResponseException.ErrorCode.ToString();
            }

            WebException webException = GetInnerWebException(exception);
            HttpWebResponse httpWebResponse = webException?.Response as HttpWebResponse;
            if (httpWebResponse != null)
            {
                return httpWebResponse.StatusCode.ToString();
            }

            return exception.Message;
        }        

        public static bool IsPotentiallyRecoverable(this ServiceRemoteException exception)
        {
            ServiceResponseException serviceResponseException = exception as ServiceResponseException;
            if (serviceResponseException != null)
            {
                // Overload resolution picks the private ServiceResponseException overload here,
                // because the argument's static type is more specific, so this method does not
                // call itself.
                return IsPotentiallyRecoverable(serviceResponseException);
            }

            ServiceRequestException serviceRequestException = exception as ServiceRequestException;
            if (serviceRequestException != null)
            {
                return IsPotentiallyRecoverable(serviceRequestException);
            }

            AutodiscoverResponseException autodiscoverResponseException = exception as AutodiscoverResponseException;
            if (autodiscoverResponseException != null)
            {
                return IsPotentiallyRecoverable(autodiscoverResponseException);
            }

            // Any other ServiceRemoteException type is treated as not recoverable.
            return false;
        }

        public static bool IsServiceError(this ServiceRemoteException exception, ServiceError serviceError)
        {
            ServiceResponseException serviceResponseException = exception as ServiceResponseException;
            // Returns false for any exception that is not a ServiceResponseException, whatever its
            // error code.
            return (serviceResponseException != null) && (serviceResponseException.ErrorCode == serviceError);
        }

        public static bool TryGetErrorDetail(this ServiceResponseException exception, string key, out string value)
        {
            // value stays null when false comes back because Response or ErrorDetails is null;
            // TryGetValue handles a missing key.
            value = null;
            return exception.Response?.ErrorDetails != null && exception.Response.ErrorDetails.TryGetValue(key, out value);
        }

        private static bool IsPotentiallyRecoverable(this ServiceResponseException exception)
        {
            ServiceError errorCode = exception.ErrorCode;
            // The error codes listed here are treated as transient server conditions worth
            // retrying.
            bool flag = ((((((((((errorCode == ServiceError.ErrorServerBusy) || (errorCode == ServiceError.ErrorInternalServerTransientError)) || (errorCode == ServiceError.ErrorInsufficientResources)) || (errorCode == ServiceError.ErrorADUnavailable)) || (errorCode == ServiceError.ErrorADOperation)) || (errorCode == ServiceError.ErrorMailboxStoreUnavailable)) || (errorCode == ServiceError.ErrorMessageTrackingTransientError)) || (errorCode == ServiceError.ErrorTimeoutExpired)) || (errorCode == ServiceError.ErrorInvalidSyncStateData)) || (errorCode == ServiceError.ErrorConnectionFailed)) || (errorCode == ServiceError.ErrorNotEnoughMemory);
            if (!flag)
            {
                // When the error code is not in the list, the transport checks used for
                // ServiceRequestException still apply. For example, a response exception wrapping
                // an HTTP 503 still counts as recoverable.
                flag = ((((HasHttpStatusCode(exception, HttpStatusCode.ServiceUnavailable) || HasWebExceptionStatus(exception, WebExceptionStatus.ConnectionClosed)) || HasWebExceptionStatus(exception, WebExceptionStatus.KeepAliveFailure)) || HasWebExceptionStatus(exception, WebExceptionStatus.SendFailure)) || HasWebExceptionStatus(exception, WebExceptionStatus.ReceiveFailure));
            }
            return flag;
        }

        private static bool IsPotentiallyRecoverable(this ServiceRequestException exception)
        {
            return ((((HasHttpStatusCode(exception, HttpStatusCode.ServiceUnavailable) || HasWebExceptionStatus(exception, WebExceptionStatus.ConnectionClosed)) || HasWebExceptionStatus(exception, WebExceptionStatus.KeepAliveFailure)) || HasWebExceptionStatus(exception, WebExceptionStatus.SendFailure)) || HasWebExceptionStatus(exception, WebExceptionStatus.ReceiveFailure));
        }

        private static bool IsPotentiallyRecoverable(this AutodiscoverResponseException exception)
        {
            AutodiscoverErrorCode errorCode = exception.ErrorCode;
            // Only ServerBusy and InternalServerError count; every other Autodiscover code is
            // treated as final.
            return ((errorCode == AutodiscoverErrorCode.ServerBusy) || (errorCode == AutodiscoverErrorCode.InternalServerError));
        }

        private static bool HasHttpStatusCode(this ServiceRemoteException exception, HttpStatusCode statusCode)
        {
            bool result = false;
            WebException webException = GetInnerWebException(exception);
            if (webException != null)
            {
                HttpWebResponse httpWebResponse = webException.Response as HttpWebResponse;

                // A WebException with no response yields false here, even though
                // HasWebExceptionStatus may still match its status.
                result = (httpWebResponse != null && httpWebResponse.StatusCode == statusCode);
            }

            return result;
        }

        private static bool HasWebExceptionStatus(this ServiceRemoteException exception, WebExceptionStatus status)
        {
            var webException = GetInnerWebException(exception);
            return webException != null && webException.Status == status;
        }

        private static WebException GetInnerWebException(Exception ex)
        {
            WebException result = null;
            // The walk starts with ex itself, so a WebException passed directly is returned, and
            // the first WebException found in the chain wins. For example, a
            // ServiceRequestException wrapping a WebException returns that inner WebException.
            while ((ex != null) && (result == null))
            {
                result = ex as WebException;
                ex = ex.InnerException;
            }

            return result;
        }
    }
}
