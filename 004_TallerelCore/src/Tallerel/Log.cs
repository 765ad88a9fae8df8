/*
 * Static front over one NLog logger named "Tallerel.Logger", which the static constructor fetches
 * once. Each method builds a LogEventInfo at Info or Error level and stores the event type's
 * string form as the "logEventType" property. Some overloads also attach a caller-supplied object
 * as "data". The exception overloads add "exceptionType", "exceptionMessage" and the exception
 * itself. The finished event then goes to the shared logger, where configured layouts can read
 * these properties.
 */
using NLog;

namespace Tallerel
{
    public static class Log
    {
        /// <summary>
        /// Shared by every method below and assigned only in the static constructor.
        /// </summary>
        private static readonly Logger Logger;

        static Log() => Logger = LogManager.GetLogger("Tallerel.Logger");

        public static void Info(LogEventType logEventType, string message)
        {
            var logEventInfo = new LogEventInfo(LogLevel.Info, Logger.Name, message);
            // LogEventType.ToString returns its "Prefix-code" name, so targets receive a value
            // such as "DB-01" rather than a class name.
            logEventInfo.Properties["logEventType"] = logEventType.ToString();
            Logger.Log(logEventInfo);
        }

        public static void Info(LogEventType logEventType, string message, object data)
        {
            var logEventInfo = new LogEventInfo(LogLevel.Info, Logger.Name, message);
            logEventInfo.Properties["logEventType"] = logEventType.ToString();
            // The object is stored as given; how it is rendered depends on the configured NLog
            // layout.
            logEventInfo.Properties["data"] = data;
            Logger.Log(logEventInfo);
        }

        public static void Error(LogEventType logEventType, string message)
        {
            var logEventInfo = new LogEventInfo(LogLevel.Error, Logger.Name, message);
            logEventInfo.Properties["logEventType"] = logEventType.ToString();
            Logger.Log(logEventInfo);
        }

        public static void Error(LogEventType logEventType, string message, object data)
        {
            var logEventInfo = new LogEventInfo(LogLevel.Error, Logger.Name, message);
            logEventInfo.Properties["logEventType"] = logEventType.ToString();
            logEventInfo.Properties["data"] = data;
            Logger.Log(logEventInfo);
        }

        public static void Error(LogEventType logEventType, string message, System.Exception exception)
        {
            var logEventInfo = new LogEventInfo(LogLevel.Error, Logger.Name, message);
            logEventInfo.Properties["logEventType"] = logEventType.ToString();
            // Type and message are copied into separate properties so layouts can emit them as
            // fields next to the attached exception.
            logEventInfo.Properties["exceptionType"] = exception.GetType().ToString();
            logEventInfo.Properties["exceptionMessage"] = exception.Message;
            logEventInfo.Exception = exception;
            Logger.Log(logEventInfo);
        }

        public static void Error(LogEventType logEventType, string message, object data, System.Exception exception)
        {
            var logEventInfo = new LogEventInfo(LogLevel.Error, Logger.Name, message);
            logEventInfo.Properties["logEventType"] = logEventType.ToString();
            logEventInfo.Properties["exceptionType"] = exception.GetType().ToString();
            logEventInfo.Properties["exceptionMessage"] = exception.Message;
            logEventInfo.Properties["data"] = data;
            logEventInfo.Exception = exception;
            Logger.Log(logEventInfo);
        }
    }
}
