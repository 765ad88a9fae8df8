using System.Linq;
using System.Web.Mvc;
using SyreTor.Services;
using Tallerel;

namespace RoomMate.Web.Models
{
    /// <summary>The choice of a logo: none, or one of the current tenant's images.</summary>
    public class LogoSelectListProviderAttribute : SelectListProviderAttribute
    {
        public override SelectList CreateSelectList()
        {
            var imageNames = IoC.Resolve<IResourceImageManager>().FileNames.OrderBy(name => name);
            // The empty entry comes first so the choice can mean no logo. After it, the image file
            // names follow sorted by name.
            return new[] { string.Empty }.Concat(imageNames).ToSelectList(name => name, name => name);
        }
    }
}
