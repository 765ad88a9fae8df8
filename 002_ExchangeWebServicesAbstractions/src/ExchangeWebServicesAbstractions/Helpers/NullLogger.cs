/*
 * Implements the logger as a shared instance that discards every message and never allows service
 * URLs to be logged.
 */
using System;

namespace ExchangeWebServicesAbstractions.Helpers
{
   public class NullLogger : ILogger
   {
      public static readonly NullLogger Instance = new NullLogger();

      /// <summary>
      /// A private constructor means the static Instance is the only object.
      /// </summary>
      private NullLogger()
      {
      }

      public bool LogServiceUrl { get { return false; } }
      public void Debug(object source, string message) { }
      public void Error(object source, string message) { }
      public void Error(object source, string message, Exception ex) { }
   }
}
