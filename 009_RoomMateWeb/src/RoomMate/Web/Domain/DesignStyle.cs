/*
 * Identifies a display design as a style name plus a sub-style name, with "Black" and "Base"
 * filling in for missing values. StyleId and FromId convert to and from a combined id through
 * DesignSubdesignParser. ExcludeBootstrap reads a flag from a style's info.xml, which lets the
 * renderer leave out the default bootstrap stylesheet.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RoomMate.Web.Helpers;
using IO = Tallerel.IO;

namespace RoomMate.Web.Domain
{
    public class DesignStyle
    {
        public static readonly DesignStyle Default = new DesignStyle(null, null);

        public string StyleId
        {
            // Only a non-Base sub-style is joined into the id, so Black/Base yields just "Black".
            get { return HasSubStyle ? DesignSubdesignParser.Join(StyleName, SubStyleName) : StyleName; }
        }

        public string StyleName { get; private set; }

        public string SubStyleName { get; private set; }

        public bool HasSubStyle
        {
            // The comparison ignores case, so "base" or "BASE" also count as no sub-style.
            get { return !SubStyleName.Equals("Base", StringComparison.InvariantCultureIgnoreCase); }
        }

        public DesignStyle(string style, string customStyle)
        {
            StyleName = string.IsNullOrEmpty(style) ? "Black" : style;
            SubStyleName = string.IsNullOrEmpty(customStyle) ? "Base" : customStyle;
        }

        public DesignStyle WithDefaultSubStyle()
        {
            return HasSubStyle ? new DesignStyle(StyleName, "Base") : this;
        }

        public static DesignStyle FromId(string id)
        {
            return new DesignStyle(DesignSubdesignParser.DesignOf(id), DesignSubdesignParser.SubDesignOf(id));
        }

        public bool ExcludeBootstrap(IO.DirectoryPath path)
        {
            if (!System.IO.Directory.Exists(path.Path))
            {
                return false;
            }

            // Prefers info.xml in a subfolder named exactly "Base" (case-sensitive) and otherwise
            // looks in the given folder itself.
            IO.FilePath filePath = (path.GetDirectories().FirstOrDefault(d => d.Name == "Base") ?? path).GetFile("info.xml");

            if (!filePath.Exists)
            {
                return false;
            }

            using (Stream infoXmlStream = filePath.OpenRead())
            {
                XDocument xDocInfo = XDocument.Load(infoXmlStream);

                if (xDocInfo.Root.Element("ExcludeBootstrap") == null)
                {
                    return false;
                }

                bool excludeBootstrap;

                // bool.TryParse accepts only true or false, in any case; any other text, such as
                // "1", yields false.
                if (!bool.TryParse(xDocInfo.Root.Element("ExcludeBootstrap").Value, out excludeBootstrap))
                {
                    return false;
                }

                return excludeBootstrap;
            }
        }
    }
}
