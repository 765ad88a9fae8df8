/*
 * Assembles a DisplayDesign for a screen type and DesignStyle from files under a tenant design
 * folder, falling back to a shared design folder when the tenant copy is missing. Render fills the
 * four parts in turn: CSS link tags, header HTML, body HTML built from three asset kinds, and
 * screen.js script tags. HTML assets are read from disk, and their src and href values are
 * rewritten into URLs that point at the design action or the tenant image path. Sub-styles cascade
 * onto the Base sub-style, and every step shares the folders and URL prefixes set in the
 * constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using RoomMate.Web.Helpers;

using IO = Tallerel.IO;

namespace RoomMate.Web.Domain
{
    public class DisplayDesignRenderer
    {
        /// <summary>
        /// Searched first for every file; _sharedDesignFolder is the fallback, and a path under it
        /// is returned even when neither copy exists.
        /// </summary>
        private readonly IO.DirectoryPath _tenantDesignFolder;
        private readonly IO.DirectoryPath _sharedDesignFolder;
        /// <summary>
        /// Base URL for rewritten image references, which keep only the file name.
        /// </summary>
        private readonly string _tenantImagePath;

        /// <summary>
        /// Prefix of every design asset URL; relative paths are sent as a relativePath query value.
        /// </summary>
        private readonly string _designActionUrl;

        public DisplayDesignRenderer(IO.DirectoryPath tenantDesignFolder, IO.DirectoryPath sharedDesignFolder, string designActionUrl, string tenantImagePath)
        {
            _tenantDesignFolder = tenantDesignFolder;
            _sharedDesignFolder = sharedDesignFolder;
            _designActionUrl = designActionUrl;
            _tenantImagePath = tenantImagePath;
        }

        public DisplayDesign Render(SyreTor.Models.DisplayScreenType type, DesignStyle style)
        {
            // Checksum is left unset here; callers can fill it from ComputeContentsChecksum.
            return new DisplayDesign
            {
                BaseCss = RenderBaseCss(type, style),
                HeaderContent = RenderHeader(type, style),
                BodyContent = RenderBody(type, style),
                ScreenBinding = RenderScreenBinding(type, style),
            };
        }

        private string RenderBaseCss(SyreTor.Models.DisplayScreenType type, DesignStyle style)
        {
            // The three shared stylesheets are always linked, in this order, from
            // <type>/Shared/css.
            var baseCss = BaseCssInclude(type, "Interaction.css");

            baseCss += BaseCssInclude(type, "InfoStyle.css");
            baseCss += BaseCssInclude(type, "ScreenError.css");
            // Bootstrap is added only for Room screens, and only when the style neither ships its
            // own copy nor opts out.
            if (type == SyreTor.Models.DisplayScreenType.Room && !IsBootstrapOverridden(type, style))
            {
                baseCss += BaseCssInclude(type, "bootstrap.css");
            }

            return baseCss;
        }

        private bool IsBootstrapOverridden(SyreTor.Models.DisplayScreenType type, DesignStyle style)
        {
            // Only the shared folder is checked for <type>/<style>/<sub-style>/css/bootstrap.css;
            // a tenant copy of that file does not count.
            var sharedPath = new DesignPathBuilder(type)
                .WithStyle(style)
                .WithPath(@"css\bootstrap.css")
                .ToFilePath(_sharedDesignFolder);

            if (sharedPath.Exists)
            {
                return true;
            }

            // Only the tenant folder is consulted for the ExcludeBootstrap flag in info.xml.
            var tenantPath = new DesignPathBuilder(type)
                .WithStyle(style)
                .ToFilePath(_tenantDesignFolder);

            if (style.ExcludeBootstrap(tenantPath.Directory))
            {
                return true;
            }

            return false;
        }

        private string RenderHeader(SyreTor.Models.DisplayScreenType type, DesignStyle style)
        {
            return RenderDesignStyleAsset(type, style, DesignOptions.HeaderOptions);
        }

        private string RenderBody(SyreTor.Models.DisplayScreenType type, DesignStyle style)
        {
            // Appends the body, the style templates and the shared templates in that order, each
            // already cascaded over sub-styles.
            var bodyContent = new StringBuilder();
            bodyContent.Append(RenderDesignStyleAsset(type, style, DesignOptions.BodyContentOptions));
            bodyContent.Append(RenderDesignStyleAsset(type, style, DesignOptions.TemplateOptions));
            bodyContent.Append(RenderDesignStyleAsset(type, style, DesignOptions.SharedTemplateOptions));

            return bodyContent.ToString();
        }

        private string BaseCssInclude(SyreTor.Models.DisplayScreenType screenType, string fileName)
        {
            var relativeFilePath = System.IO.Path.Combine(screenType.ToString(), "Shared", "css", fileName);
            // Example: Room and InfoStyle.css produce a link whose href is the design action URL
            // for Room/Shared/css/InfoStyle.css.
            return $@"<link href=""{CreateDesignActionUrl(relativeFilePath)}"" rel=""stylesheet"" type=""text/css"" />";
        }

        private string RenderDesignStyleAsset(SyreTor.Models.DisplayScreenType screenType,
            DesignStyle style,
            DesignOptions options)
        {
            var sb = new StringBuilder();

            // The cascade order depends on the asset kind. For a non-template in the style folder,
            // the Base sub-style's output comes first, so the sub-style's file follows and can
            // override it.
            if (options.DesignAssetType != DesignAssetType.Template && style.HasSubStyle &&
                options.DesignFolderLocation == DesignFolderLocation.StyleFolder)
            {
                DesignStyle defaultSubStyle = style.WithDefaultSubStyle();
                // Recursion stops after one level because WithDefaultSubStyle returns a Base style
                // whose HasSubStyle is false.
                sb.Append(RenderDesignStyleAsset(screenType, defaultSubStyle, options));
            }

            DesignPathBuilder assetFolderPathBuilder = options.DesignFolderLocation == DesignFolderLocation.StyleFolder
                ? new DesignPathBuilder(screenType)
                    .WithStyle(style)
                    .WithFile(options.GetFileName())
                : new DesignPathBuilder(screenType)
                    .WithPath(options.GetStyleFolder(style))
                    .WithFile(options.GetFileName());

            IO.FilePath assetFilePath = assetFolderPathBuilder.ToFilePath(_tenantDesignFolder);

            // If neither copy exists, the shared path is kept and RenderFileContents reports it as
            // missing.
            if (!assetFilePath.Exists)
            {
                assetFilePath = assetFolderPathBuilder.ToFilePath(_sharedDesignFolder);
            }

            sb.Append(RenderFileContents(assetFilePath, screenType, style, options));

            // Templates cascade the other way, with the sub-style's templates coming before the
            // Base ones. Example for Black/Red: the body is Base then Red, while the templates are
            // Red then Base.
            if (options.DesignAssetType == DesignAssetType.Template && style.HasSubStyle &&
                options.DesignFolderLocation == DesignFolderLocation.StyleFolder)
            {
                DesignStyle defaultSubStyle = style.WithDefaultSubStyle();
                sb.Append(RenderDesignStyleAsset(screenType, defaultSubStyle, options));
            }

            return sb.ToString();
        }

        private string RenderFileContents(IO.FilePath filePath,
            SyreTor.Models.DisplayScreenType screenType,
            DesignStyle style,
            DesignOptions options)
        {
            if (!filePath.Exists)
            {
                // With a sub-style selected, a missing file renders as empty text. Otherwise an
                // inline error block names the full file path, puts the page script into error
                // mode and logs through errorHandler.
                if (style.HasSubStyle)
                {
                    return string.Empty;
                }
                return
                    $@"<div style=""background-color:#FFF;color:#000;""><b>{filePath.Path}</b> file was not found, please add it or select another style for the display"
                    + @"<script>$(document).ready(function(){"
                    + @"try{inErrorMode = true;}catch(e){}"
                    + @"if (errorHandler) {"
                    + @"errorHandler.logFormatedError(" + '\'' + "error downloading display style" + '\'' + ")}"
                    + @"});</script></div>";
            }


            var contents = filePath.ReadAllText();
            // src is rewritten before href, each according to its own replace setting from the
            // options.
            contents = RewriteDesignAssetUrls("src", screenType, style, contents, options.SrcReplaceType);
            contents = RewriteDesignAssetUrls("href", screenType, style, contents, options.HrefReplaceType);

            return contents;
        }

        private string RenderScreenBinding(SyreTor.Models.DisplayScreenType screenType, DesignStyle style)
        {
            // always add access to the base style 
            var relativeFilePath = System.IO.Path.Combine(screenType.ToString(), style.StyleName, "Base", "scripts",
                "screen.js");

            // A Black/Red style gets Room/Black/Base/scripts/screen.js first, and any sub-style
            // script tag is appended after it.
            var screenBindingScriptTagToReturn = $@"<script src=""{CreateDesignActionUrl(relativeFilePath)}"" type=""text/javascript""></script>";

            if (style.HasSubStyle)
            {
                var subStyleRelativePath = System.IO.Path.Combine(screenType.ToString(), style.StyleName, style.SubStyleName,
                "scripts", "screen.js");

                var cascadingFilePathExists = GetCascadingFilePath(relativeFilePath).Exists;

                if (cascadingFilePathExists)
                {
                    screenBindingScriptTagToReturn +=
                        $@"<script src=""{CreateDesignActionUrl(subStyleRelativePath)}"" type=""text/javascript""></script>";
                }
            }

            return screenBindingScriptTagToReturn;
        }

        private string CreateDesignActionUrl(string relativeFilePath)
        {
            IO.FilePath inTenantPath = GetCascadingFilePath(relativeFilePath);

            // Not testing permissions nor website expired here
            // The url rewrite handles it

            // Create the url to the DesignAction
            // Prepend the tenant path onto the action-path of the requested asset

            // Assumes the filename (and path) does not have any special characters
            if (!inTenantPath.Exists)
            {
                // if file was not found assume it is under shared or some other state (let the action figure it out)
                return $@"{_designActionUrl}?relativePath={SyreTor.Commons.PathUtils.FilePathToFileUrl(relativeFilePath)}";
            }

            // When the file resolves in either folder, its ComputeChecksumHash value is appended
            // after a '?' on the relativePath value.
            return $@"{_designActionUrl}?relativePath={SyreTor.Commons.PathUtils.FilePathToFileUrl(relativeFilePath)}?{inTenantPath.ComputeChecksumHash()}";
        }

        private string CreateImageActionUrl(string relativeFilePath)
        {
            // Only the file name reaches the image URL; the folders in relativeFilePath are used
            // just to find the file and its checksum. Example: Room/Black/Base/images/logo.png
            // gives {_tenantImagePath}/logo.png, plus the checksum when the file exists.
            IO.FilePath designFilePath = GetCascadingFilePath(relativeFilePath);
            // Not testing permissions nor website expired here
            // The url rewrite handles it

            // Create the url to the action
            // Prepend the tenant path onto the action-path of the requested asset

            // Assumes the filename (and path) does not have any special characters
            if (!designFilePath.Exists)
            {
                // if file was not found assume it is under shared or some other state (let the action figure it out)
                return $@"{_tenantImagePath}/{System.IO.Path.GetFileName(relativeFilePath)}";
            }

            // Unlike the missing-file branch, the name here goes through FilePathToFileUrl.
            return $@"{_tenantImagePath}/{SyreTor.Commons.PathUtils.FilePathToFileUrl(System.IO.Path.GetFileName(relativeFilePath))}?{designFilePath.ComputeChecksumHash()}";
        }

        private IO.FilePath GetCascadingFilePath(string relativeFilePath)
        {
            // Callers must check Exists on the result, because when the tenant copy is missing the
            // shared path is returned whether or not that file exists.
            IO.FilePath inTenantPath = _tenantDesignFolder.GetFile(relativeFilePath);

            if (!inTenantPath.Exists)
            {
                inTenantPath = _sharedDesignFolder.GetFile(relativeFilePath);
            }

            return inTenantPath;
        }

        private string RewriteDesignAssetUrls(string urlReferenceAttribute,
            SyreTor.Models.DisplayScreenType type,
            DesignStyle style,
            string html,
            DesignAttributeReplace replaceType)
        {
            // DoNotReplace returns the HTML untouched without running the regex.
            if (replaceType == DesignAttributeReplace.DoNotReplace)
            {
                return html;
            }

            // Group 1 captures a double-quoted, single-quoted or unquoted value after the
            // attribute name, with optional spaces around '='; matching ignores case.
            var urlPattern = urlReferenceAttribute + @"\s*=\s*(?:[""'](?<1>[^""']*)[""']|(?<1>\S+))";
            // Keyed by the whole matched text, so a reference repeated in the HTML is rewritten
            // once and every copy is replaced in the final pass.
            Dictionary<string, string> replacePairs = new Dictionary<string, string>();

            try
            {
                // The one-second timeout bounds each match attempt; on timeout, the pairs
                // collected so far are still applied below.
                System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(html, urlPattern,
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled,
                    System.TimeSpan.FromSeconds(1.0));

                while (match.Success)
                {
                    string clientOriginal = match.Groups[0].Value;
                    string clientUri = match.Groups[1].Value;

                    // We need to make sure it doesn't start with a # client side tag, that it doesn't contain illegal characters
                    // and that it is a relative path and not an absolute url 

                    if (!clientUri.StartsWith("#") &&
                        SyreTor.Commons.PathUtils.IsLegalFileName(clientUri) &&
                        System.Uri.TryCreate(clientUri, System.UriKind.RelativeOrAbsolute, out System.Uri uri) &&
                        !uri.IsAbsoluteUri)
                    {
                        // make sure the DesignAction can correctly find it
                        string relativeFilePath = System.IO.Path.Combine(type.ToString(), style.StyleName,
                            style.SubStyleName, clientUri);

                        // OnDesignFolder sends the value to the design action, and any other
                        // replacing setting sends it to the image URL. Example: src='img/a.png'
                        // for Room and Black/Base becomes src="<design action URL for
                        // Room/Black/Base/img/a.png>".
                        var replacementUrl = replaceType == DesignAttributeReplace.OnDesignFolder
                            ? CreateDesignActionUrl(relativeFilePath)
                            : CreateImageActionUrl(relativeFilePath);

                        // The rebuilt attribute is always double-quoted, whatever quoting the
                        // original used.
                        replacePairs[clientOriginal] = urlReferenceAttribute + "=\"" + replacementUrl + "\"";
                    }

                    match = match.NextMatch();
                }
            }
            catch (System.Text.RegularExpressions.RegexMatchTimeoutException)
            {
                System.Console.WriteLine("The matching operation timed out.");
            }

            foreach (KeyValuePair<string, string> kvp in replacePairs)
            {
                // String.Replace swaps every occurrence of the matched text anywhere in the HTML,
                // not only at the original match position.
                html = html.Replace(kvp.Key, kvp.Value);
            }

            return html;
        }

        /// <summary>
        /// Mutable builder: each call appends to the same path and returns the same instance, so
        /// one builder holds one path.
        /// </summary>
        public class DesignPathBuilder
        {
            private string _path;

            public DesignPathBuilder(SyreTor.Models.DisplayScreenType screenType)
            {
                _path = screenType.ToString();
            }

            public DesignPathBuilder WithStyle(DesignStyle style)
            {
                // Both names are always added, so the Base sub-style appears as its own folder.
                _path = System.IO.Path.Combine(_path, style.StyleName, style.SubStyleName);
                return this;
            }

            public DesignPathBuilder WithPath(string path)
            {
                _path = System.IO.Path.Combine(_path, path);
                return this;
            }

            public DesignPathBuilder WithFile(string fileName)
            {
                _path = System.IO.Path.Combine(_path, "html", fileName);
                return this;
            }

            public IO.FilePath ToFilePath(IO.DirectoryPath designFolderPath)
            {
                return designFolderPath.GetFile(_path);
            }

            public string ToRelativeUri()
            {
                // Converts platform directory separators to '/' for use in URLs.
                return _path.Replace(System.IO.Path.DirectorySeparatorChar, '/');
            }
        }
    }
}
