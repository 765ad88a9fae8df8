/*
 * A CommandRequest whose Perform deserializes the JSON response body into T.
 */
using System.Net;
using Tallerel.Serialization;

namespace Tallerel.Net
{
    public class QueryRequest<T> : CommandRequest
    {
        protected QueryRequest(CookieContainer cookies, string url, FormHttpPostData postData, ICredentials credentials)
            : base(cookies, url, postData, credentials)
        {
        }

        public static QueryRequest<TResult> CreatPost<TResult>(CookieContainer cookies, string url, FormHttpPostData postData, ICredentials credentials)
        {
            return new QueryRequest<TResult>(cookies, url, postData, credentials);
        }

        /// <summary>
        /// Hides the base Perform with new. A call through a CommandRequest reference therefore
        /// runs the base version and returns nothing, and Result is set either way.
        /// </summary>
        public new T Perform() => Serializer.JsonDeserialize<T>(Execute());
    }
}
