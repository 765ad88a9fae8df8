/*
 * Builds URLs to the Get action of the Image controller, either with an imageName route value or
 * as the base path.
 */
namespace System.Web.Mvc
{
    public static class UrlHelperExtensions
    {
        public static string TenantImageUrl(this UrlHelper urlHelper, string imageName)
        {
            return urlHelper.Action("Get", "Image", new { imageName });
        }

        public static string TenantImagesPath(this UrlHelper urlHelper)
        {
            return urlHelper.Action("Get", "Image");
        }
    }
}
