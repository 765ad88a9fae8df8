/*
 * Maps the version numbers the server reports to the EWS API version to request, logs the choice,
 * and returns both as an ExchangeServerVersion.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions.Helpers
{
   public static partial class ExchangeServerInfoExtensions
   {
      public static ExchangeServerVersion GetExchangeServerVersion(this ExchangeServerInfo serverInfo, ILogger logger)
      {
         if (serverInfo == null) throw new ArgumentNullException(nameof(serverInfo));
         // Build and Revision of this Version hold MajorBuildNumber and MinorBuildNumber; a
         // negative component makes the Version constructor throw.
         var version = new Version(serverInfo.MajorVersion, serverInfo.MinorVersion, serverInfo.MajorBuildNumber, serverInfo.MinorBuildNumber);
         // Examples: 14.1 gives Exchange2010_SP1 and 14.2 gives Exchange2010_SP2. 15.0 with build
         // 846 gives Exchange2013, while 15.0.847, 15.1 and 16.0 give
         // ExchangeVersionHelper.Latest, and 8.0 gives Exchange2007_SP1.
         var apiVersion = version.Major < 14 ? ExchangeVersion.Exchange2007_SP1
            : version.Major == 14 ? (version.Minor == 0 ? ExchangeVersion.Exchange2010 : version.Minor == 1 ? ExchangeVersion.Exchange2010_SP1 : ExchangeVersion.Exchange2010_SP2)
            : version.Major == 15 && version.Minor == 0 && version.Build < 847 ? ExchangeVersion.Exchange2013 : ExchangeVersionHelper.Latest;
         logger.Debug(serverInfo, "Exchange server " + version + " speaks API version " + apiVersion);
         return new ExchangeServerVersion(version, apiVersion);
      }
   }
}
