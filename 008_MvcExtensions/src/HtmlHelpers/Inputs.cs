using System.Linq.Expressions;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using SyreTor.Commons.Utilities;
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
