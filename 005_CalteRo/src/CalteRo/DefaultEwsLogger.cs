/*
 * Routes the EWS helper library's log calls into Log through one shared instance, tagging each
 * entry with the runtime type name of its source and always reporting LogServiceUrl as false.
 */
using System;
using ExchangeWebServicesAbstractions.Helpers;
using Tallerel;

namespace CalteRo
{
    public class DefaultEwsLogger : ILogger
    {
        public bool LogServiceUrl => false;

        public static readonly ILogger Instance = new DefaultEwsLogger();

        private DefaultEwsLogger()
        {
        }

        public void Debug(object source, string message)
        {
            // Debug messages are written at Info level; a null source gives a null type name.
            Log.Info(UncategorizedLogEvents.Uncategorized_383, message, new {source = source?.GetType().ToString()});
        }

        public void Error(object source, string message)
        {
            Log.Error(UncategorizedLogEvents.Uncategorized_384, message, new { source = source?.GetType().ToString() });
        }

        public void Error(object source, string message, Exception ex)
        {
            Log.Error(UncategorizedLogEvents.Uncategorized_385, message, new { source = source?.GetType().ToString() }, ex);
        }
    }
}
