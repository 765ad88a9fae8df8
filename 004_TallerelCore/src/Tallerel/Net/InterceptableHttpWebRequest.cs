/*
 * A WebRequest that forwards its settings to an inner HttpWebRequest. On GetResponse it reads the
 * real body, passes it through the transformer and returns a response carrying the rewritten body.
 * Headers, content type and response address still come from the original response; only the body
 * and ContentLength change.
 */
using System;
using System.IO;
using System.Net;

namespace Tallerel.Net
{
    public class InterceptableHttpWebRequest : WebRequest
    {
        private readonly HttpWebRequest _request;
        private readonly IHttpWebResponseTransformer _transformer;

        public InterceptableHttpWebRequest(Uri uri, IHttpWebResponseTransformer transformer)
        {
            _request = (HttpWebRequest)CreateDefault(uri); // by scheme: not through a creator registered for this uri's prefix
            _transformer = transformer;
        }

        public override Uri RequestUri => _request.RequestUri;

        public override string Method { get => _request.Method; set => _request.Method = value; }

        public override WebHeaderCollection Headers { get => _request.Headers; set => _request.Headers = value; }

        public override string ContentType { get => _request.ContentType; set => _request.ContentType = value; }

        public override long ContentLength { get => _request.ContentLength; set => _request.ContentLength = value; }

        public override ICredentials Credentials { get => _request.Credentials; set => _request.Credentials = value; }

        public override bool UseDefaultCredentials { get => _request.UseDefaultCredentials; set => _request.UseDefaultCredentials = value; }

        public override bool PreAuthenticate { get => _request.PreAuthenticate; set => _request.PreAuthenticate = value; }

        public override int Timeout { get => _request.Timeout; set => _request.Timeout = value; }

        public override IWebProxy Proxy { get => _request.Proxy; set => _request.Proxy = value; }

        public override Stream GetRequestStream() => _request.GetRequestStream();

        public override WebResponse GetResponse()
        {
            // Error statuses throw here as they do for any HttpWebRequest, so the transformer is
            // only called for responses that come back normally.
            var response = (HttpWebResponse)_request.GetResponse();
            // The encoding is taken before the read, so the rewritten text is re-encoded in the
            // same character set it was decoded from.
            var encoding = HttpClient.GetEncoding(response);
            // ReadContent consumes the original body stream but leaves the response open;
            // TransformedWebResponse closes it in Close.
            var content = HttpClient.ReadContent(response);

            return new TransformedWebResponse(response, encoding.GetBytes(_transformer.TransformResponse(response, content)));
        }

        private class TransformedWebResponse : WebResponse
        {
            private readonly HttpWebResponse _response;
            private readonly byte[] _content;

            public TransformedWebResponse(HttpWebResponse response, byte[] content)
            {
                _response = response;
                _content = content;
            }

            /// <summary>
            /// Reports the byte count of the transformed body, not of the original.
            /// </summary>
            public override long ContentLength => _content.Length;

            public override string ContentType => _response.ContentType;

            public override WebHeaderCollection Headers => _response.Headers;

            public override Uri ResponseUri => _response.ResponseUri;

            /// <summary>
            /// Each call returns a new stream, so the body can be read again from the start.
            /// </summary>
            public override Stream GetResponseStream() => new MemoryStream(_content);

            /// <summary>
            /// Closing releases the underlying HttpWebResponse that the body was read from.
            /// </summary>
            public override void Close() => _response.Close();
        }
    }
}
