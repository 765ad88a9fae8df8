/*
 * Ordered name/value pairs encoded as a form body; duplicate names are kept.
 */
using System.Collections.Generic;
using System.Linq;

namespace Tallerel.Net
{
    public class FormHttpPostData : List<KeyValuePair<string, string>>
    {
        public void Add(string name, string value) => Add(new KeyValuePair<string, string>(name, value));

        /// <summary>
        /// Each name and value is percent-encoded and a null value becomes empty. For example,
        /// ("q", "a b") gives q=a%20b.
        /// </summary>
        public override string ToString() => string.Join("&", this.Select(x => System.Uri.EscapeDataString(x.Key) + "=" + System.Uri.EscapeDataString(x.Value ?? "")));
    }
}
