/*
 * Sets up NLog for a web application. The log folder is created under App_Data and exposed through
 * LogDirectory, and two file targets share one layout.
 */
using System.Reflection;
using System.Web;
using NLog;
using NLog.Config;
using NLog.Targets;
using Tallerel.IO;

namespace Tallerel.Logging
{
    public static class LogConfiguration
    {
        private const string Layout = "${longdate} ${level:uppercase=true} [${tenant}] ${event-properties:item=logEventType} ${message} ${event-properties:item=data} ${exception:format=tostring}";

        public static DirectoryPath LogDirectory { get; private set; }

        public static void Configure(HttpServerUtilityBase server)
        {
            // the web app holds the layout renderers the layout names (e.g. ${tenant})
            ConfigurationItemFactory.Default.RegisterItemsFromAssembly(Assembly.GetCallingAssembly());

            LogDirectory = new DirectoryPath(server.MapPath("~/App_Data"));
            LogDirectory.Create();

            var configuration = new LoggingConfiguration();
            // Info through Fatal goes to log.txt. It rolls over at 10 × 1024 × 1024 = 10,485,760
            // bytes into numbered archives, and at most 5 archives are kept.
            configuration.AddRule(LogLevel.Info, LogLevel.Fatal, new FileTarget("log")
            {
                FileName = LogDirectory.GetFile("log.txt").Path,
                ArchiveFileName = LogDirectory.GetFile("log.{#}.txt").Path,
                ArchiveAboveSize = 10 * 1024 * 1024,
                MaxArchiveFiles = 5,
                Layout = Layout
            });
            // Error and Fatal also go to a per-day file under ErrorLog, so each error is written
            // to both targets. Debug and Trace reach neither target.
            configuration.AddRule(LogLevel.Error, LogLevel.Fatal, new FileTarget("errors")
            {
                FileName = LogDirectory.Combine("ErrorLog").Path + System.IO.Path.DirectorySeparatorChar + "${shortdate}.txt",
                Layout = Layout
            });
            // Assigning the configuration activates it and replaces whatever NLog configuration
            // was active before.
            LogManager.Configuration = configuration;
        }
    }
}
