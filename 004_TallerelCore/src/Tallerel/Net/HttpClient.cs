/*
 * A thin wrapper over HttpWebRequest. Post sends a UTF-8 form body with the stored cookies,
 * credentials and timeout, and the static readers decode a response in its declared character set.
 */
using System.IO;
using System.Net;
using System.Text;

namespace Tallerel.Net
{
    public class HttpClient
    {
        private readonly CookieContainer _cookies;
        private readonly ICredentials _credentials;

        public HttpClient(CookieContainer cookies = null, ICredentials credentials = null)
        {
            _cookies = cookies;
            _credentials = credentials;
        }

        /// <summary>
        /// Per-request timeout in milliseconds; the default of 100000 is 100 seconds.
        /// </summary>
        public int TimeoutMilliseconds { get; set; } = 100000;

        public HttpWebResponse Post(string url, FormHttpPostData postData)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Timeout = TimeoutMilliseconds;
            request.CookieContainer = _cookies;
            request.Credentials = _credentials;

            var body = Encoding.UTF8.GetBytes(postData.ToString());
            // ContentLength is the UTF-8 byte count, not the character count. It is set before the
            // request stream is opened.
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);

            // An error status such as 404 or 500 surfaces here as a WebException instead of a
            // returned response.
            return (HttpWebResponse)request.GetResponse();
        }

        public static string ReadResponse(HttpWebResponse response)
        {
            // Disposes the response after reading it; use ReadContent when the response must stay
            // open.
            using (response)
                return ReadContent(response);
        }

        /// <summary>Reads the body of <paramref name="response"/> in its character set, leaving the response undisposed.</summary>
        internal static string ReadContent(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), GetEncoding(response)))
                return reader.ReadToEnd();
        }

        internal static Encoding GetEncoding(HttpWebResponse response)
        {
            try
            {
                // A missing charset, or a name that Encoding.GetEncoding rejects with
                // ArgumentException, falls back to UTF-8.
                return string.IsNullOrEmpty(response.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(response.CharacterSet);
            }
            catch (System.ArgumentException)
            {
                return Encoding.UTF8;
            }
        }
    }
}
