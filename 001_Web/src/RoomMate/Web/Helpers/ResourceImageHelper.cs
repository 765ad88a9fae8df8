/*
 * Copies the directory named by SampleImagesPath into the given directory; while SampleImagesPath
 * is null, nothing is copied.
 */
using Tallerel.IO;

namespace RoomMate.Web.Helpers
{
    public static class ResourceImageHelper
    {
        public static string SampleImagesPath { get; set; }

        public static void CopyResourceImagesToPath(DirectoryPath path)
        {
            if (SampleImagesPath != null)
            {
                new DirectoryPath(SampleImagesPath).AsSystemDirectoryPath().CopyTo(path);
            }
        }
    }
}
