/*
 * Contract for listing, deleting and saving uploaded images, reporting success as bools.
 */
using System.Security;
using System.Web;

namespace SyreTor.Services
{
    public interface IResourceImageManager
    {
        string[] FileNames { get; }
        bool DeleteImage( string imageFileName );
        bool SaveFile( HttpPostedFileBase file );
    }
}
