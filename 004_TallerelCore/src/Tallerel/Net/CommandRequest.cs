/*
 * Sends one form POST and records the outcome in Result, whether the call succeeds or fails.
 * Perform discards the body, while subclasses use the content that Execute returns. The HttpClient
 * is built on the caller's CookieContainer, so cookies set by one request are sent by later
 * requests that share that container.
 */
using System;
using System.Net;

namespace Tallerel.Net
{
    public class CommandRequest
    {
        private readonly string _url;
        private readonly FormHttpPostData _postData;

        protected CommandRequest(CookieContainer cookies, string url, FormHttpPostData postData, ICredentials credentials)
        {
            _url = url;
            _postData = postData;
            HttpClient = new HttpClient(cookies, credentials);
        }

        public HttpClient HttpClient { get; }

        /// <summary>
        /// Null until Execute has run.
        /// </summary>
        public WebRequestResult Result { get; private set; }

        public static CommandRequest CreatePost(CookieContainer cookies, string url, FormHttpPostData postData, ICredentials credentials)
        {
            return new CommandRequest(cookies, url, postData, credentials);
        }

        public void Perform() => Execute();

        protected string Execute()
        {
            try
            {
                var response = HttpClient.Post(_url, _postData);
                var statusCode = response.StatusCode;
                var content = HttpClient.ReadResponse(response);
                Result = new WebRequestResult(statusCode, content, null);
                return content;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                // the response stays undisposed: error interpretation reads its status and address from the exception
                Result = new WebRequestResult(response.StatusCode, HttpClient.ReadContent(response), ex);
                // The bare throw rethrows with the original stack, after Result has captured the
                // error response's status and body.
                throw;
            }
            catch (Exception ex)
            {
                // Failures without an HTTP response, including a WebException that has no
                // response, leave status and content null.
                Result = new WebRequestResult(null, null, ex);
                throw;
            }
        }
    }
}
