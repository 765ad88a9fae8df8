/*
 * Rewrites a decoded response body, and InterceptableHttpWebRequest returns the result in place of
 * the original body.
 */
using System.Net;

namespace Tallerel.Net
{
    public interface IHttpWebResponseTransformer
    {
        string TransformResponse(HttpWebResponse response, string responseContent);
    }
}
