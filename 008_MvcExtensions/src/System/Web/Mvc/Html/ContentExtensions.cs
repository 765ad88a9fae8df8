/*
 * Flag set of DOM events whose values combine bitwise, e.g. KeyUp|Change is 3.
 */
using System.Linq.Expressions;

namespace System.Web.Mvc.Html
{
    [Flags]
    public enum DomEvent
    {
        None = 0,
        KeyUp = 1,
        Change = 2
    }
}
