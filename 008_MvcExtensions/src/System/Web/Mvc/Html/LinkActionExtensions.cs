/*
 * Target choices for link actions: Content or Popup.
 */
using System.Linq.Expressions;

namespace System.Web.Mvc.Html
{
    #region #Enums ActionTarget

    public enum ActionTarget
    {
        Content,
        Popup
    }

    #endregion
}
