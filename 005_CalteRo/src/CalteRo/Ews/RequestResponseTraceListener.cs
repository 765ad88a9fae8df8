/*
 * Rebuilds the most recent EWS HTTP exchange from the EWS managed API's trace callbacks so it can
 * be read back as text. The explicit ITraceListener.Trace parses each trace type name into
 * TraceFlags, passes the message through TraceHelper.GetMessageBody, and routes the result to a
 * private Trace that fills a RequestInfoBuilder. A request-headers trace starts a new builder, and
 * the request body, response headers and response body traces fill the current one. CurrentRequest
 * asks the builder for an ExcecutedRequestInfo, which pairs an HttpMessageInfo request with an
 * optional response; each of these holds an HttpHeaderInfo that parses its raw header text lazily.
 * The builder field is shared across calls, so traces are expected to arrive with the request
 * headers first.
 */
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using System;
using System.IO;
using System.Text;

namespace CalteRo.Ews
{
  public class RequestResponseTraceListener : ITraceListener
  {
    /// <summary>
    /// Null until the first request-headers trace arrives. After that it is also null while the
    /// current builder lacks a request body, because TryBuild fails in that case.
    /// </summary>
    public ExcecutedRequestInfo CurrentRequest
    {
      get
      {
        if (_currentRequest == null)
        {
          return null;
        }

        _currentRequest.TryBuild(out var requestInfo);

        return requestInfo;
      }
    }

    /// <summary>
    /// Replaced, not reset, on each request-headers trace; the other trace types write into
    /// whichever builder is current.
    /// </summary>
    private RequestInfoBuilder _currentRequest;

    /// <summary>
    /// Trace types that do not parse as TraceFlags are ignored. Any exception from parsing or
    /// recording is logged with the raw type and message and is not rethrown.
    /// </summary>
    void ITraceListener.Trace(string traceType, string traceMessage)
    {
      try
      {
        if (Enum.TryParse<TraceFlags>(traceType, out var traceFlags))
        {
          var messageBody = TraceHelper.GetMessageBody(traceMessage);

          Trace(traceFlags, messageBody);
        }
      }
      catch (Exception ex)
      {
        Log.Error(UncategorizedLogEvents.Uncategorized_158, "Error parsing trace message. Type: " + traceType + ". Message: " + traceMessage, ex);
      }
    }

    private void Trace(TraceFlags traceType, string messageBody)
    {
      switch (traceType)
      {
        case TraceFlags.EwsRequest:
          _currentRequest.AddRequestBody(messageBody);
          break;

        case TraceFlags.EwsResponse:
          _currentRequest.AddResponseBody(messageBody);
          break;

        case TraceFlags.EwsResponseHttpHeaders:
          _currentRequest.AddResponseHeaders(new HttpHeaderInfo(messageBody));
          break;

        // Request headers mark the start of a new exchange, so the previous exchange is logged in
        // full before its builder is discarded.
        case TraceFlags.EwsRequestHttpHeaders:
          if (_currentRequest != null)
          {
            Log.Info(UncategorizedLogEvents.Uncategorized_156, "Creating new request. Previous:" + Environment.NewLine + this.CurrentRequest?.ToString());
          }

          _currentRequest = new RequestInfoBuilder();
          this._currentRequest.AddRequestHeaders(new HttpHeaderInfo(messageBody));
          break;

        default:
          // Other flags are only logged and leave the builder untouched.
          Log.Info(UncategorizedLogEvents.Uncategorized_157, "Received: " + traceType + " : " + messageBody);
          break;
      }
    }

    /// <summary>
    /// Collects the four trace parts of one exchange. Each Add call overwrites the earlier value,
    /// so a repeated trace keeps only the latest part.
    /// </summary>
    private class RequestInfoBuilder
    {
      private HttpHeaderInfo _requestHeaders;
      private string _requestBody;
      private HttpHeaderInfo _responseHeaders;
      private string _responseBody;

      public void AddRequestHeaders(HttpHeaderInfo headers)
      {
        this._requestHeaders = headers;
      }

      public void AddResponseHeaders(HttpHeaderInfo headers)
      {
        this._responseHeaders = headers;
      }

      internal void AddRequestBody(string messageBody)
      {
        this._requestBody = messageBody;
      }

      internal void AddResponseBody(string messageBody)
      {
        this._responseBody = messageBody;
      }

      public bool TryBuild(out ExcecutedRequestInfo requestInfo)
      {
        // Request headers and request body are both required; the response is optional.
        if (this._requestHeaders == null || this._requestBody == null)
        {
          requestInfo = null;
          return false;
        }

        try
        {
          var httpRequest = new HttpMessageInfo(HttpMessageType.Request, this._requestHeaders, this._requestBody);
          HttpMessageInfo httpResponse = null;

          if (_responseHeaders != null)
          {
            // A response that has headers but no body trace gets an empty body, because
            // HttpMessageInfo rejects a null body.
            httpResponse = new HttpMessageInfo(HttpMessageType.Response, this._responseHeaders, _responseBody ?? string.Empty);
          }

          requestInfo = new ExcecutedRequestInfo
          {
            Request = httpRequest,
            Response = httpResponse
          };

          return true;
        }
        catch (Exception ex)
        {
          // Construction failures are logged and reported as false rather than thrown to the
          // CurrentRequest getter.
          Log.Error(UncategorizedLogEvents.Uncategorized_159, "Error creating request/response info: ", ex);
          requestInfo = null;
          return false;
        }
      }
    }
  }

  /// <summary>
  /// Settable only inside this assembly. Response is null when no response headers were traced.
  /// </summary>
  public class ExcecutedRequestInfo
  {
    public HttpMessageInfo Request { get; internal set; }

    public HttpMessageInfo Response { get; internal set; }

    public override string ToString()
    {
      var sb = new StringBuilder();
      try
      {
        sb.AppendLine(" --- EWS REQUEST ---");
        sb.AppendLine(this.Request.ToString());

        if (Response != null)
        {
          sb.AppendLine();
          sb.AppendLine(" --- EWS RESPONSE ---");
          sb.AppendLine(this.Response.ToString());
          sb.AppendLine(" --------------------");
        }
      }
      catch (Exception ex)
      {
        // Formatting errors are appended as text, so ToString itself does not throw from this
        // block.
        sb.AppendLine("ERROR: " + ex.ToAggregatedErrorMessage());
      }

      return sb.ToString();
    }
  }

  /// <summary>
  /// Standard header detail for HTTP request/response
  /// </summary>
  public class HttpHeaderInfo
  {
    private readonly string _raw;
    /// <summary>
    /// Parsing is deferred until Headers is first read, so callers that only use Raw never trigger
    /// it.
    /// </summary>
    private readonly Lazy<System.Collections.Specialized.NameValueCollection> _headers;
    private Exception _parseException;

    public string Raw
    {
      get { return _raw; }
    }

    public System.Collections.Specialized.NameValueCollection Headers
    {
      get { return _headers.Value; }
    }

    public HttpHeaderInfo(string raw)
    {
      if (raw == null)
      {
        throw new ArgumentNullException(nameof(raw));
      }

      _raw = raw;
      _headers = new Lazy<System.Collections.Specialized.NameValueCollection>(() => Parse());
    }

    private System.Collections.Specialized.NameValueCollection Parse()
    {
      var headers = new System.Collections.Specialized.NameValueCollection();
      try
      {
        using (var stream = new System.IO.StringReader(_raw))
        {
          foreach (var line in stream.ReadAllLines())
          {
            // Example: in 'Content-Type: text/xml' the colon is at index 12, which gives the key
            // 'Content-Type' and the value from index 14, 'text/xml'. The parser assumes exactly
            // one space after the colon. Lines with no colon, or with a colon at index 0, such as
            // a request line or status line, are skipped.
            var indexOfColon = line.IndexOf(':');
            if (indexOfColon > 0)
            {
              var key = line.Substring(0, indexOfColon);
              var value = line.Substring(indexOfColon + 2);

              headers.Add(key, value);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception stops parsing, for example a line that ends at its colon, which makes
        // Substring run past the end. Headers added before that point are still returned.
        _parseException = ex;
      }

      return headers;
    }
  }

  /// <summary>
  /// Available message types. Used internally with HttpMessageInfo.
  /// </summary>
  public enum HttpMessageType
  {
    /// <summary>
    /// Message being sent is a request
    /// </summary>
    Request,

    /// <summary>
    /// Message being sent is a response.
    /// </summary>
    Response
  }

  /// <summary>
  /// A complete HTTP request or response.
  /// </summary>
  public class HttpMessageInfo
  {
    public HttpMessageType Type { get; private set; }

    public HttpHeaderInfo Headers { get; private set; }

    public string Body { get; private set; }

    /// <summary>
    /// Header and body must both be non-null; an empty body is accepted.
    /// </summary>
    public HttpMessageInfo(HttpMessageType type, HttpHeaderInfo header, string body)
    {
      if (header == null)
      {
        throw new ArgumentNullException(nameof(header));
      }

      if (body == null)
      {
        throw new ArgumentNullException(nameof(body));
      }

      this.Type = type;

      this.Headers = header;

      this.Body = body;
    }

    /// <summary>
    /// Raw headers, a blank line, then the body, in the same arrangement as an HTTP message.
    /// </summary>
    public override string ToString()
    {
      return this.Headers.Raw + Environment.NewLine + Environment.NewLine + this.Body;
    }
  }
}
