/*
 * Holds errors from a calendar resource API that Json.NET reads into CalendarResourceApiError. It
 * also defines an exception that carries one or more of these errors and can be searched by error
 * code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace RoomMate.Web.DataSources.GoogleApps
{
    public class CalendarResourceApiError
    {
        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }

        [JsonProperty("InvalidInput")]
        public string InvalidInput { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }


        public override string ToString()
        {
            return string.Format("[ ErrorCode = '{0}', InvalidInput = '{1}', Reason = '{2}' ]", this.ErrorCode, this.InvalidInput, this.Reason);
        }
    }


    public class CalendarResourceApiException : Exception
    {
        public ICollection<CalendarResourceApiError> Errors { get; private set; }


        public CalendarResourceApiException(IEnumerable<CalendarResourceApiError> errors)
        {
            // The errors are copied into a list first so they can be counted once. An empty
            // sequence throws, so every instance holds at least one error.
            this.Errors = new List<CalendarResourceApiError>(errors);
            if (this.Errors.Count == 0)
            {
                throw new ArgumentException("Enumeration contains no errors", "errors");
            }
        }


        public bool ContainsErrorCode(int errorCode)
        {
            // True if at least one stored error has the given code.
            return this.Errors.Any(x => x.ErrorCode == errorCode);
        }


        public override string ToString()
        {
            // Joins the bracketed form of each error with bare commas, e.g. "[ ... ],[ ... ]".
            return string.Join(",", this.Errors.Select(e => e.ToString()));
        }
    }
}
