/*
 * Extracts the body text from a trace message string by dropping everything up to the first '>'
 * and then a trailing eight characters.
 */
using System;

namespace ExchangeWebServicesAbstractions.Helpers
{
   public static class TraceHelper
   {
      public static string GetMessageBody(string traceMessage)
      {
         if (traceMessage == null)
            throw new ArgumentNullException("traceMessage");

         // With no '>', IndexOf returns -1 and the +1 keeps the whole string.
         string messageBody = traceMessage.Substring(traceMessage.IndexOf('>') + 1).Trim();
         if (messageBody.Length >= 8)
         {
            // For example, "<Tag a=1> body </Trace>" becomes "body </Trace>" and then "body",
            // because "</Trace>" is eight characters long.
            messageBody = messageBody.Substring(0, messageBody.Length - 8);
            messageBody = messageBody.Trim();
         }
         return messageBody;
      }
   }
}
