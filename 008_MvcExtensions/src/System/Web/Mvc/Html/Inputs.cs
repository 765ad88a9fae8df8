/*
 * Kinds of input control a content field can be rendered as.
 */
using System.Linq.Expressions;
using SyreTor.MvcExtensions.Validation;

namespace System.Web.Mvc.Html
{
    public enum ContentFieldType
    {
        TextBox,
        Password,
        SecurePassword,
        NumericTextBox,
        DropdownList,
        Control,
        Checkbox
    }
}
