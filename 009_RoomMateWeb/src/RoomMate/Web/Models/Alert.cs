/*
 * Carries a one-message success or error notice between requests. Factory methods and an implicit
 * string conversion build it, and FromTempData reads it back from the "alert" TempData entry.
 */
using System.Web.Mvc;

namespace RoomMate.Web.Models
{
    public class Alert
    {
        public string Message { get; private set; }
        public bool IsSuccess { get; private set; }
        
        public Alert(string message, bool isSuccess)
        {
            Message = message ?? string.Empty;
            IsSuccess = isSuccess;
        }

        public override string ToString()
        {
            return Message;
        }

        public static implicit operator Alert(string sucessMessage)
        {
            return Success(sucessMessage);
        }
        
        public static Alert Success(string message)
        {
            return new Alert(message, true);
        } 
        
        public static Alert Error(string message)
        {
            return new Alert(message, false);
        }

        public static Alert FromTempData(TempDataDictionary dict)
        {
            object o;
            if (dict.TryGetValue("alert", out o))
            {
                // A stored Alert is returned as is. Any other value goes through the implicit
                // operator and yields a success alert, whose message is empty when the value is
                // not a string. Null comes back only when the key is absent.
                return o as Alert ?? (Alert) (o as string);
            }
            return null;
        }
    }
}
