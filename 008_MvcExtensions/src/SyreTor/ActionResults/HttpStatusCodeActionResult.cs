/*
 * Action result that sets an HTTP status code and can also write plain body text. Preset static
 * instances cover OK, Forbidden, NotFound and two 401 variants. The private Unauthorized subclass
 * calls the base ExecuteResult for the status and body, then applies its forms-authentication
 * redirect setting to the response.
 */
using System;
using System.Net;
using System.Web.Mvc;

namespace SyreTor.ActionResults
{
    public class HttpStatusCodeActionResult : ActionResult
    {
        private readonly HttpStatusCode _httpStatusCode;
        private readonly string _response;

        public HttpStatusCode StatusCode { get { return _httpStatusCode; } }
        public string Response { get { return _response; } }

        /// <summary>
        /// The single-argument form passes an empty body, so ExecuteResult writes no text.
        /// </summary>
        public HttpStatusCodeActionResult( HttpStatusCode httpStatusCode )
            : this( httpStatusCode, string.Empty )
        {            
            _httpStatusCode = httpStatusCode;
        }

        public HttpStatusCodeActionResult( HttpStatusCode httpStatusCode, string response )
        {
            // A null body is rejected here so ExecuteResult can read _response.Length without a
            // null check, and the empty string means no body.
            if ( response == null )
                throw new ArgumentNullException( "response" );

            _httpStatusCode = httpStatusCode;
            _response = response;
        }

        public override void ExecuteResult( ControllerContext context )
        {
            context.HttpContext.Response.StatusCode = (int)_httpStatusCode;
            // Any non-200 code, such as 404, asks IIS not to swap in its own custom error page, so
            // the written status and body reach the client.
            if ( _httpStatusCode != HttpStatusCode.OK )
            {
                context.HttpContext.Response.TrySkipIisCustomErrors = true;
            }
            if ( _response.Length > 0 )
            {
                context.HttpContext.Response.Write( _response );
            }
        }

        public static HttpStatusCodeActionResult OK = new HttpStatusCodeActionResult( HttpStatusCode.OK );
        public static HttpStatusCodeActionResult Forbidden = new HttpStatusCodeActionResult( HttpStatusCode.Forbidden );
        public static HttpStatusCodeActionResult NotFound = new HttpStatusCodeActionResult( HttpStatusCode.NotFound );

        /// <summary>
        /// Use for AJAX 401 responses, which aren't automatically redirected by forms authentication.
        /// </summary>
        public static HttpStatusCodeActionResult Unauthorized = new UnauthorizedHttpStatusCodeActionResult();

        /// <summary>
        /// Use for AJAX 401 responses, which aren't automatically redirected by forms authentication.
        /// Suppresses forms authentication redirect so that 
        /// the user remains on the current.
        /// </summary>
        public static HttpStatusCodeActionResult UnauthorizedSuppressFormsAuthenticationRedirect = new UnauthorizedHttpStatusCodeActionResult { SuppressFormsAuthenticationRedirect = true };

        private class UnauthorizedHttpStatusCodeActionResult : HttpStatusCodeActionResult
        {
            public bool SuppressFormsAuthenticationRedirect { get; set; }

            /// <summary>
            /// Every 401 instance carries the body text "Authentication required".
            /// </summary>
            public UnauthorizedHttpStatusCodeActionResult()
                : base( HttpStatusCode.Unauthorized, "Authentication required" )
            {                
            }
            public override void ExecuteResult( ControllerContext context )
            {
                base.ExecuteResult( context );
                // This is set after the base call writes the status and body, and true keeps forms
                // authentication from turning the 401 into a login redirect.
                context.HttpContext.Response.SuppressFormsAuthenticationRedirect = SuppressFormsAuthenticationRedirect;
            }
        }

    }
}
