/*
 * Fixes four kinds of design asset. Each pairs an html file name with its asset type, its folder
 * and the treatment of its src and href attributes. Callers pick a static instance and ask it for
 * the file name and for a style's folder.
 */
using System.IO;
using RoomMate.Web.Domain;

namespace RoomMate.Web.Helpers
{
    // Which html file of a design an asset is, where it lies and how its src/href urls are rewritten
    public class DesignOptions
    {
        /// <summary>
        /// The header rewrites both src and href onto the design folder. The body content points
        /// src at the resource image instead.
        /// </summary>
        public static readonly DesignOptions HeaderOptions = new DesignOptions("header.html", DesignAssetType.Header, DesignFolderLocation.StyleFolder, DesignAttributeReplace.OnDesignFolder, DesignAttributeReplace.OnDesignFolder);
        public static readonly DesignOptions BodyContentOptions = new DesignOptions("content.html", DesignAssetType.Content, DesignFolderLocation.StyleFolder, DesignAttributeReplace.OnResourceImage, DesignAttributeReplace.OnDesignFolder);
        /// <summary>
        /// Templates keep their urls. The two template options share a file name and differ only in
        /// folder.
        /// </summary>
        public static readonly DesignOptions TemplateOptions = new DesignOptions("templates.html", DesignAssetType.Template, DesignFolderLocation.StyleFolder, DesignAttributeReplace.DoNotReplace, DesignAttributeReplace.DoNotReplace);
        public static readonly DesignOptions SharedTemplateOptions = new DesignOptions("templates.html", DesignAssetType.Template, DesignFolderLocation.SharedFolder, DesignAttributeReplace.DoNotReplace, DesignAttributeReplace.DoNotReplace);

        private readonly string _fileName;

        /// <summary>
        /// The constructor is private, so these four instances are the only ones.
        /// </summary>
        private DesignOptions(string fileName, DesignAssetType assetType, DesignFolderLocation folderLocation, DesignAttributeReplace srcReplaceType, DesignAttributeReplace hrefReplaceType)
        {
            _fileName = fileName;
            DesignAssetType = assetType;
            DesignFolderLocation = folderLocation;
            SrcReplaceType = srcReplaceType;
            HrefReplaceType = hrefReplaceType;
        }

        public DesignAssetType DesignAssetType { get; }
        public DesignFolderLocation DesignFolderLocation { get; }
        public DesignAttributeReplace SrcReplaceType { get; }
        public DesignAttributeReplace HrefReplaceType { get; }

        public string GetFileName() => _fileName;

        /// <summary>
        /// Shared templates come from Shared. Others come from StyleName joined to SubStyleName
        /// with the platform separator.
        /// </summary>
        public string GetStyleFolder(DesignStyle style) => DesignFolderLocation == DesignFolderLocation.SharedFolder ? "Shared" : Path.Combine(style.StyleName, style.SubStyleName);
    }
}
