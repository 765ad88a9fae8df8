/*
 * Adds a property attribute whose subclasses build that property's select list. Also turns any
 * sequence into a SelectList, using value and text selectors.
 */
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Mvc
{
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class SelectListProviderAttribute : Attribute
    {
        public abstract SelectList CreateSelectList();
    }

    public static class SelectListEnumerableExtensions
    {
        public static SelectList ToSelectList<T>(this IEnumerable<T> items, Func<T, string> value, Func<T, string> text)
        {
            // The items are built into a list once, here.
            return new SelectList(items.Select(item => new SelectListItem { Value = value(item), Text = text(item) }).ToList(), "Value", "Text");
        }
    }
}
