using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Security.Principal;
using System.Web;

namespace RoomMate.Tests
{
    // The web objects a controller, filter, result or URL helper is given in the tests, outside hosting (see TestSite): a request
    // at the site's root, a response whose text is kept in Body, a session, and the items of one request.

    /// <summary>A request at the site's root; the form and the address given, signed in and sent by script when set.</summary>
    internal class TestRequest : HttpRequestBase
    {
        /// <summary>
        /// Set through an object initializer; both are false by default.
        /// </summary>
        public bool Authenticated, Ajax;
        private readonly NameValueCollection _form;
        private readonly Uri _url;

        public TestRequest(NameValueCollection form = null, string url = null)
        {
            // A missing form becomes an empty collection, so readers never get null.
            _form = form ?? new NameValueCollection();
            // Url stays null when no address is given; code that reads Url.Host then throws.
            _url = url == null ? null : new Uri(url);
        }

        public override NameValueCollection Form => _form;
        public override NameValueCollection QueryString { get; } = new NameValueCollection();
        public override NameValueCollection Headers { get; } = new NameValueCollection();
        public override HttpCookieCollection Cookies { get; } = new HttpCookieCollection();
        public override NameValueCollection ServerVariables { get; } = new NameValueCollection();
        public override Uri Url => _url;
        public override bool IsAuthenticated => Authenticated;
        /// <summary>
        /// Only this key answers, and only when Ajax is set; MVC's IsAjaxRequest reads
        /// request["X-Requested-With"].
        /// </summary>
        public override string this[string key] => key == "X-Requested-With" && Ajax ? "XMLHttpRequest" : null;
        /// <summary>
        /// With the site at the root, generated links start at "/", e.g. "/Rooms?roomPage=1".
        /// </summary>
        public override string ApplicationPath => "/";
        public override string AppRelativeCurrentExecutionFilePath => "~/";
        public override string PathInfo => "";
    }

    /// <summary>A response whose text (Output and Write) is kept in Body.</summary>
    internal class TestResponse : HttpResponseBase
    {
        public readonly StringWriter Body = new StringWriter();
        /// <summary>
        /// The setter is ignored, so text written through Output always lands in Body.
        /// </summary>
        public override TextWriter Output { get => Body; set { } }
        public override void Write(string s) => Body.Write(s);
        public override string ContentType { get; set; }
        public override int StatusCode { get; set; }
        public override bool TrySkipIisCustomErrors { get; set; }
        public override bool SuppressFormsAuthenticationRedirect { get; set; }
        /// <summary>
        /// Returns the path unchanged, so URL helpers give their links exactly as generated.
        /// </summary>
        public override string ApplyAppPathModifier(string virtualPath) => virtualPath;
        /// <summary>
        /// Clear, AppendHeader and End do nothing, so results that call them do not throw.
        /// </summary>
        public override void Clear() { }
        public override void AppendHeader(string name, string value) { }
        public override void End() { }
        public override HttpCachePolicyBase Cache { get; } = new TestCachePolicy();
    }

    /// <summary>The response's caching headers, kept nowhere.</summary>
    internal class TestCachePolicy : HttpCachePolicyBase
    {
        public override void SetMaxAge(TimeSpan delta) { }
        public override void SetCacheability(HttpCacheability cacheability) { }
    }

    internal class TestSession : HttpSessionStateBase
    {
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();
        /// <summary>
        /// A missing key gives null rather than KeyNotFoundException, as a session does.
        /// </summary>
        public override object this[string name] { get => _items.TryGetValue(name, out var v) ? v : null; set => _items[name] = value; }
        public override void Remove(string name) => _items.Remove(name);
    }

    internal class TestContext : HttpContextBase
    {
        public TestContext(TestRequest request = null) => Request = request ?? new TestRequest();
        public override HttpRequestBase Request { get; }
        public override HttpResponseBase Response { get; } = new TestResponse();
        public override HttpSessionStateBase Session { get; } = new TestSession();
        public override IDictionary Items { get; } = new Hashtable();
        public override IPrincipal User { get; set; }
        /// <summary>
        /// No services come from the context; callers get null.
        /// </summary>
        public override object GetService(Type serviceType) => null;
    }

    /// <summary>An uploaded file of those bytes.</summary>
    internal class Upload : HttpPostedFileBase
    {
        private readonly byte[] _bytes;
        public Upload(string name, byte[] bytes, string contentType = null) { FileName = name; _bytes = bytes; ContentType = contentType; }
        public override string FileName { get; }
        public override string ContentType { get; }
        public override int ContentLength => _bytes.Length;
        /// <summary>
        /// A new stream per read, so each reader starts at position 0.
        /// </summary>
        public override Stream InputStream => new MemoryStream(_bytes);
        public override void SaveAs(string filename) => File.WriteAllBytes(filename, _bytes);
    }
}
