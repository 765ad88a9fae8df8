/*
 * Lets callers get an ExchangeServerVersion from server info without passing a logger.
 */
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions.Helpers
{
   public static partial class ExchangeServerInfoExtensions
   {
      public static ExchangeServerVersion GetExchangeServerVersion(
         this ExchangeServerInfo serverInfo)
      {
         // Passes the no-op logger to the overload that takes an ILogger, so nothing is logged.
         return serverInfo.GetExchangeServerVersion(NullLogger.Instance);
      }
   }
}
