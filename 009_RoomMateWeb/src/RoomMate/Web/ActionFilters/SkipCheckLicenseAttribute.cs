/*
 * Empty marker: CheckLicenseAttribute skips its check on actions or controllers carrying it.
 */
using System.Web.Mvc;

namespace RoomMate.Web.ActionFilters
{
    public class SkipCheckLicenseAttribute : ActionFilterAttribute
    {
    }
}
