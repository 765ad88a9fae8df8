/*
 * Modes for placing Ajax response content: replace, insert before, or insert after.
 */
namespace Tallerel.Mvc.Ajax
{
    public enum InsertionMode
    {
        Replace,
        InsertBefore,
        InsertAfter
    }
}
