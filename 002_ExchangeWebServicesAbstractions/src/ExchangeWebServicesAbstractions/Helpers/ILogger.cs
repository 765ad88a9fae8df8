/*
 * Defines the logging calls that helpers use, plus a switch saying whether service URLs may be
 * logged.
 */
using System;

namespace ExchangeWebServicesAbstractions.Helpers
{
    public interface ILogger
    {
        bool LogServiceUrl { get; }
        void Debug(object source, string message);
        void Error(object source, string message);
        void Error(object source, string message, Exception ex);
    }
}
