/*
 * Action result that serializes Data to JSON with Json.NET onto the response output. The
 * constructor picks date handling from a JsonContext value, and ExecuteResult applies ContentType,
 * ContentEncoding and Formatting before serializing. Settings may be changed between construction
 * and execution.
 */
using System;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SyreTor.ActionResults
{
    public class JsonNetResult : ActionResult
    {
        public enum JsonContext
        {
            Web,
            Interop,
            Iso,
            WebApi
        }
        public Encoding ContentEncoding { get; set; }
        public string ContentType { get; set; }
        public object Data { get; set; }

        public JsonSerializerSettings SerializerSettings { get; set; }
        public Formatting Formatting { get; set; }

        /// <summary>
        /// Defaults to the Web context, so dates use the JavaScript date converter.
        /// </summary>
        public JsonNetResult() : this( JsonContext.Web )
        {
            
        }

        public JsonNetResult( JsonContext jsonContext )
        {
            SerializerSettings = new JsonSerializerSettings();
            // WebApi, like any other unmatched value, adds no converter and keeps Json.NET's
            // default date handling.
            switch ( jsonContext )
            {
                case JsonContext.Iso:
                    SerializerSettings.Converters.Add( new IsoDateTimeConverter() );
                    break;
                case JsonContext.Web:
                    SerializerSettings.Converters.Add( new JavaScriptDateTimeConverter() );
                    break;
                case JsonContext.Interop:
                    SerializerSettings.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;
                    break;
            }
        }

        public override void ExecuteResult( ControllerContext context )
        {
            if ( context == null )
            {
                throw new ArgumentNullException( "context" );
            }
            HttpResponseBase response = context.HttpContext.Response;

            // An empty or null ContentType falls back to application/json.
            response.ContentType = !string.IsNullOrEmpty( ContentType )
                                       ? ContentType
                                       : "application/json";
            if ( ContentEncoding != null )
            {
                response.ContentEncoding = ContentEncoding;
            }
            // With null Data the response gets only headers and no body, not a JSON null.
            if ( Data != null )
            {
                JsonTextWriter writer =
                    new JsonTextWriter( response.Output ) { Formatting = Formatting };
                JsonSerializer serializer = JsonSerializer.Create( SerializerSettings );
                serializer.Serialize( writer, Data );
                // Flush pushes the buffered JSON through to the response writer.
                writer.Flush();
            }
        }
    }
}
