using System.Web.Mvc;

namespace SyreTor.ActionResults
{
    /// <summary>The outcome of an AJAX command as JSON: <c>{"status":"success"}</c> or <c>{"status":"failure"}</c>.</summary>
    public class AjaxStatusResult : ContentResult
    {
        public enum Result
        {
            Success,
            Failure
        }

        public AjaxStatusResult(Result status)
        {
            // The lower-cased member name is the wire value: Result.Failure gives
            // {"status":"failure"}. Renaming a member changes what clients receive.
            Content = "{\"status\":\"" + status.ToString().ToLowerInvariant() + "\"}";
            ContentType = "application/json";
        }
    }
}
