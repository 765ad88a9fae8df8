/*
 * Exception type carrying a message and the inner exception that caused it.
 */
using System;

namespace RoomMate.Web.Domain
{
    public class StaleDataException : Exception
    {
        public StaleDataException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
