/*
 * A snapshot of one request's status code, body and exception.
 */
using System;
using System.Net;

namespace Tallerel.Net
{
    public class WebRequestResult
    {
        public WebRequestResult(HttpStatusCode? statusCode, string content, Exception exception)
        {
            StatusCode = statusCode;
            Content = content;
            Exception = exception;
        }

        public HttpStatusCode? StatusCode { get; }

        public string Content { get; }

        public Exception Exception { get; }

        /// <summary>
        /// Lifted comparisons are false for a null status, so a result without a response is never
        /// OK. A 204 passes and a 301 does not.
        /// </summary>
        public bool IsOk => Exception == null && (int?)StatusCode >= 200 && (int?)StatusCode < 300;
    }
}
