/*
 * Forwards EWS trace callbacks to the Tallerel log as 'type:message' info entries, but only while
 * the supplied delegate returns true.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;

namespace CalteRo.Ews
{
  public class LoggingTraceListener : ITraceListener
  {
    private readonly Func<bool> _loggingEnabled;

    public LoggingTraceListener(Func<bool> loggingEnabled)
    {
      if (loggingEnabled == null)
      {
        throw new ArgumentNullException(nameof(loggingEnabled));
      }

      _loggingEnabled = loggingEnabled;
    }

    public void Trace(string traceType, string traceMessage)
    {
      // The delegate is called on every trace, so logging can be switched on or off at runtime
      // without replacing the listener.
      if (_loggingEnabled())
      {
        Log.Info(UncategorizedLogEvents.Uncategorized_122, traceType + ":" + traceMessage);
      }
    }
  }
}
