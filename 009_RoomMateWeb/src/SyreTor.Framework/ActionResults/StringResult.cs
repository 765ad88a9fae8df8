using System;
using System.Web.Mvc;

namespace SyreTor.ActionResults
{
    /// <summary>
    /// Writes a text as it is, as text/html: what upload scripts that post through a hidden frame can read (a JSON
    /// content type would make some browsers offer the answer as a download).
    /// </summary>
    public class StringResult : ActionResult
    {
        public StringResult(string content)
        {
            Content = content;
        }

        public string Content { get; }

        public override void ExecuteResult(ControllerContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            context.HttpContext.Response.ContentType = "text/html";
            context.HttpContext.Response.Write(Content);
        }
    }
}
