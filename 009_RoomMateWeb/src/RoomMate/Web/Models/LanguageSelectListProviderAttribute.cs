/*
 * Builds the language drop-down from all known languages. Each language's Id is the value and its
 * localized name is the text.
 */
using System.Web.Mvc;
using SyreTor.Models;

namespace RoomMate.Web.Models
{
    public class LanguageSelectListProviderAttribute : SelectListProviderAttribute
    {
        public override SelectList CreateSelectList()
        {
            return Language.Languages.ToSelectList(lang => lang.Id.ToString(), lang => lang.LocalizedName);
        }
    }
}
