using System;
using System.Web.Mvc;

namespace SyreTor.ActionResults
{
    /// <summary>The outcome of an AJAX command as JSON: <c>{"status":"success"}</c> or <c>{"status":"failure"}</c>.</summary>
    public class AjaxStatusResult : ActionResult
    {
        public enum Result
        {
            Success,
            Failure
        }

        public AjaxStatusResult(Result status)
        {
            Status = status;
        }

        public Result Status { get; }

        public override void ExecuteResult(ControllerContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            var response = context.HttpContext.Response;
            response.ContentType = "application/json";
            response.Write("{\"status\":\"" + Status.ToString().ToLowerInvariant() + "\"}");
        }
    }
}
