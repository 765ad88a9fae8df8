using System.Web.Mvc;

namespace SyreTor.ActionResults
{
    /// <summary>
    /// Writes a text as it is, as text/html: what upload scripts that post through a hidden frame can read (a JSON
    /// content type would make some browsers offer the answer as a download).
    /// </summary>
    public class StringResult : ContentResult
    {
        public StringResult(string content)
        {
            // The text goes out as given, with no escaping. A null content writes nothing.
            Content = content;
            ContentType = "text/html";
        }
    }
}
