namespace SyreTor.Localization
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Tallerel.Localization;

    /// <summary>
    /// Typed overloads read the per-type cache, while the params object[] overload builds
    /// Localizable objects on demand.
    /// </summary>
    public static class Localizer
    {
        private const string needslocalization = "THIS TEXT NEEDS TO BE LOCALIZED";
        /// <summary>
        /// The static Localize calls all share this one instance; the CreateLocalizer methods
        /// return a new, separate instance each time.
        /// </summary>
        private static readonly DefaultLocalizer localizer = new DefaultLocalizer(new DefaultLocalizationResourceProvider());

        /// <summary>
        ///     Factory method to get an instance of a DefaultLocalizer
        /// </summary>
        /// <returns>DefaultLocalizer using the default provider</returns>
        private static DefaultLocalizer GetLocalizer()
        {
            return localizer;
        }

        /// <summary>
        /// When building new pages, drop a shell function
        /// in the code instead of a hardcoded string,
        /// then select from menu: "Needs to Localize"
        /// or "Make sure this text gets localized" etc.
        /// </summary>
        public static string NeedsToBeLocalized()
        {
            // With both arguments empty, no clipboard snippet is built. The result is the marker
            // text followed by an image whose id is "[not provided]_img".
            return NeedsToBeLocalized("", "");
        }

        /// <summary>
        /// Override with two strings, allow a suggestion
        /// and the English version to show
        /// </summary>
        public static string NeedsToBeLocalized(string enumTextIdea)
        {
            // Returns the idea text as is, with no marker image.
            return enumTextIdea;
        }

        /// <summary>
        /// Override with three strings, allow a "clipboard"
        /// to store the suggested translation
        /// </summary>
        public static string NeedsToBeLocalized(string enumTextIdea, string englishVersion)
        {
            string localizedText = "";
            // Runs before the defaults below are substituted, so the snippet is only built from
            // values the caller actually supplied.
            if (!string.IsNullOrEmpty(englishVersion) && !string.IsNullOrEmpty(enumTextIdea))
            {
                localizedText = GetLocalizationText(enumTextIdea, englishVersion);
            }
            // These defaults only affect the visible output: an empty English text shows the
            // marker, and an empty idea shows "[not provided]".
            if (string.IsNullOrEmpty(englishVersion))
            {
                englishVersion = needslocalization;
            }
            if (string.IsNullOrEmpty(enumTextIdea))
            {
                enumTextIdea = "[not provided]";
            }

            // The idea text becomes part of the image id, so it must also be usable as an HTML id
            // and a jQuery selector.
            string html = string.Format("<img id='{1}_img' src='/content/images/needslocalization.png' height='20px' width='20px' title='{0} as {1}' />"
                , needslocalization
                , enumTextIdea);
            string returnHtml = string.Format("{0}{1}", englishVersion, html);
            // The data element is always longer than 20 characters, so the hidden div and script
            // are added whenever both arguments were given. Example: ("SaveDone", "Saved") yields
            // "Saved", the image SaveDone_img, a hidden div SaveDone holding <data name="SaveDone"
            // ...><value>Saved</value></data>, and the script.
            if (localizedText.Length > 20)
            {
                returnHtml += string.Format("<div id='{1}' style='display:none'>{0}</div>", localizedText, enumTextIdea);
                // Braces are doubled so string.Format emits them literally. Clicking the image
                // copies the hidden div's html through window.clipboardData.
                returnHtml += string.Format("<script>$(document).ready(function(){{ $('#{0}_img').click(function(){{ window.clipboardData.setData('Text',$('#{0}').html());alert('Copied to clipboard (IE-only)'); }}); }});</script>", enumTextIdea);
            }
            return returnHtml;
        }

        private static string GetLocalizationText(string enumTextIdea, string englishVersion)
        {
            // Shaped like a resx data entry, so it can be pasted straight into the resource file.
            string xml = "<data name=\"" + enumTextIdea + "\" xml:space=\"preserve\"><value>" + englishVersion + "</value></data>";
            return xml;

        }

        /// <summary>
        /// Factory method to create an instance of the DefaultLocalizer
        /// </summary>
        /// <returns>DefaultLocalizer with default localization provider and current user culture</returns>
        public static ILocalizer CreateLocalizer()
        {
            return new DefaultLocalizer(new DefaultLocalizationResourceProvider());
        }

        /// <summary>
        /// Factory method to create an instance of the DefaultLocalizer
        /// </summary>
        /// <param name="languageCode">Language code to use for the resource</param>
        /// <returns>DefaultLocalizer with default localization provider and specified culture</returns>
        public static ILocalizer CreateLocalizer(string languageCode)
        {
            // CultureInfo.GetCultureInfo throws CultureNotFoundException for an unknown code and
            // returns a cached read-only culture.
            return new DefaultLocalizer(new DefaultLocalizationResourceProvider(), CultureInfo.GetCultureInfo(languageCode));
        }

        /// <summary>
        /// Factory method to create an instance of the DefaultLocalizer
        /// </summary>
        /// <param name="culture">Culture info to use for localization resource</param>
        /// <returns>DefaultLocalizer with default localization provider and specified culture</returns>
        public static ILocalizer CreateLocalizer(CultureInfo culture)
        {
            return new DefaultLocalizer(new DefaultLocalizationResourceProvider(), culture);
        }


        /// <summary>
        /// Localizes multiple localization resources
        /// </summary>
        public static string Localize(params object[] keys)
        {
            // A null element anywhere in keys also fails, with NullReferenceException, because
            // IsLocalizationEnum calls GetType on it.
            if (keys == null)
                throw new ArgumentNullException("keys");
            if (keys.Length == 0)
                throw new ArgumentException("Parameter cannot be empty", "keys");

            // The first key is the resource that is looked up, so it must be a registered enum
            // even when the rest are format arguments.
            object first = keys[0];

            if (!LocalizationInternals.IsLocalizationEnum(first))
                throw new ArgumentException("First parameter must be a localization enum");

            // Is this a multi-argument lookup / formatting?  Then process as normal
            if (keys.Any(k => !LocalizationInternals.IsLocalizationEnum(k)))
            {
                // Only the first key is localized; every later key, enum or not, goes through
                // Convert.ToString. Example: (a Messages value, a Buttons member named Save, 3)
                // passes the arguments "Save" and "3". A null argument becomes an empty string.
                Localizable localizable = LocalizationInternals.CreateLocalizable(first);
                return GetLocalizer().Localize(localizable, keys.Skip(1).Select(k => Convert.ToString(k)).ToArray());
            }

            // Otherwise, build a set of localization keys together and concatenate
            StringBuilder sb = new StringBuilder();
            for(int i = 0; i < keys.Length; i++) 
            {
                // Reached only when every key is a registered enum. CreateLocalizable builds a new
                // Localizable here instead of using the per-type cache.
                Localizable localizable = LocalizationInternals.CreateLocalizable(keys[i]);
                if (i > 0)
                {
                    // First argument should be capitalized as originally defined
                    // Subsequent values will need to be uncapitalized to fit in the middle of
                    // a sentence.
                    localizable = localizable.Uncapitalized();
                }
                sb.Append(GetLocalizer().Localize(localizable));
                // Texts are joined with single spaces and no trailing space, so three keys give
                // three texts and two separators.
                if (i != keys.Length - 1)
                    sb.Append(" ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Localize a Labels enum value into a string
        /// </summary>
        public static string Localize(Labels key)
        {
            return GetLocalizer().Localize(key.AsLocalizable());
        }
        /// <summary>
        /// The cached Localizable goes through ApplyFormat before lookup; ResourceFormat values
        /// other than Capitalized and Uncapitalized leave it unchanged.
        /// </summary>
        public static string Localize(Labels key, ResourceFormat format)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format));
        }
        public static string Localize(Labels key, params string[] args)
        {
            return GetLocalizer().Localize(key.AsLocalizable(), args);
        }
        public static string Localize(Labels key, ResourceFormat format, params string[] args)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format), args);
        }



        /// <summary>
        /// Localize a Helps enum value into a string
        /// </summary>
        public static string Localize(Helps key)
        {
            return GetLocalizer().Localize(key.AsLocalizable());
        }
        public static string Localize(Helps key, ResourceFormat format)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format));
        }
        public static string Localize(Helps key, params string[] args)
        {
            return GetLocalizer().Localize(key.AsLocalizable(), args);
        }
        public static string Localize(Helps key, ResourceFormat format, params string[] args)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format), args);
        }


        /// <summary>
        /// Localize a Buttons enum value into a string
        /// </summary>
        public static string Localize(Buttons key)
        {
            return GetLocalizer().Localize(key.AsLocalizable());
        }
        public static string Localize(Buttons key, ResourceFormat format)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format));
        }
        public static string Localize(Buttons key, params string[] args)
        {
            return GetLocalizer().Localize(key.AsLocalizable(), args);
        }
        public static string Localize(Buttons key, ResourceFormat format, params string[] args)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format), args);
        }


        /// <summary>
        /// Localize a Messages enum value into a string
        /// </summary>
        public static string Localize(Messages key)
        {
            return GetLocalizer().Localize(key.AsLocalizable());
        }
        public static string Localize(Messages key, ResourceFormat format)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format));
        }
        public static string Localize(Messages key, params string[] args)
        {
            return GetLocalizer().Localize(key.AsLocalizable(), args);
        }
        public static string Localize(Messages key, ResourceFormat format, params string[] args)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format), args);
        }


        /// <summary>
        /// Localize a ToolTips enum value into a string
        /// </summary>
        public static string Localize(ToolTips key)
        {
            return GetLocalizer().Localize(key.AsLocalizable());
        }
        public static string Localize(ToolTips key, ResourceFormat format)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format));
        }
        public static string Localize(ToolTips key, params string[] args)
        {
            return GetLocalizer().Localize(key.AsLocalizable(), args);
        }
        public static string Localize(ToolTips key, ResourceFormat format, params string[] args)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format), args);
        }


        /// <summary>
        /// Localize a Dialogs enum value into a string
        /// </summary>
        public static string Localize(Dialogs key)
        {
            return GetLocalizer().Localize(key.AsLocalizable());
        }
        public static string Localize(Dialogs key, ResourceFormat format)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format));
        }
        public static string Localize(Dialogs key, params string[] args)
        {
            return GetLocalizer().Localize(key.AsLocalizable(), args);
        }
        public static string Localize(Dialogs key, ResourceFormat format, params string[] args)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format), args);
        }


        /// <summary>
        /// Localize a Menus enum value into a string
        /// </summary>
        public static string Localize(Menus key)
        {
            return GetLocalizer().Localize(key.AsLocalizable());
        }
        public static string Localize(Menus key, ResourceFormat format)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format));
        }
        public static string Localize(Menus key, params string[] args)
        {
            return GetLocalizer().Localize(key.AsLocalizable(), args);
        }
        public static string Localize(Menus key, ResourceFormat format, params string[] args)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format), args);
        }


        /// <summary>
        /// Localize a Terms enum value into a string
        /// </summary>
        public static string Localize(Terms key)
        {
            return GetLocalizer().Localize(key.AsLocalizable());
        }
        public static string Localize(Terms key, ResourceFormat format)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format));
        }
        public static string Localize(Terms key, params string[] args)
        {
            return GetLocalizer().Localize(key.AsLocalizable(), args);
        }
        public static string Localize(Terms key, ResourceFormat format, params string[] args)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format), args);
        }


        /// <summary>
        /// Localize a Emails enum value into a string
        /// </summary>
        public static string Localize(Emails key)
        {
            return GetLocalizer().Localize(key.AsLocalizable());
        }
        public static string Localize(Emails key, ResourceFormat format)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format));
        }
        public static string Localize(Emails key, params string[] args)
        {
            return GetLocalizer().Localize(key.AsLocalizable(), args);
        }
        public static string Localize(Emails key, ResourceFormat format, params string[] args)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format), args);
        }

        /// <summary>
        /// Localize a ScreenTexts enum value into a string
        /// </summary>
        public static string Localize(ScreenTexts key)
        {
            return GetLocalizer().Localize(key.AsLocalizable());
        }
        public static string Localize(ScreenTexts key, ResourceFormat format)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format));
        }
        public static string Localize(ScreenTexts key, params string[] args)
        {
            return GetLocalizer().Localize(key.AsLocalizable(), args);
        }
        public static string Localize(ScreenTexts key, ResourceFormat format, params string[] args)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format), args);
        }


        /// <summary>
        /// Localize a Javascripts enum value into a string
        /// </summary>
        public static string Localize(Javascripts key)
        {
            return GetLocalizer().Localize(key.AsLocalizable());
        }
        public static string Localize(Javascripts key, ResourceFormat format)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format));
        }
        public static string Localize(Javascripts key, params string[] args)
        {
            return GetLocalizer().Localize(key.AsLocalizable(), args);
        }
        public static string Localize(Javascripts key, ResourceFormat format, params string[] args)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format), args);
        }

        /// <summary>
        /// Localize a SplashScreens enum value into a string
        /// </summary>
        public static string Localize(SplashScreens key)
        {
            return GetLocalizer().Localize(key.AsLocalizable());
        }
        public static string Localize(SplashScreens key, ResourceFormat format)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format));
        }
        public static string Localize(SplashScreens key, params string[] args)
        {
            return GetLocalizer().Localize(key.AsLocalizable(), args);
        }
        public static string Localize(SplashScreens key, ResourceFormat format, params string[] args)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format), args);
        }

        /// <summary>
        /// Localize a VisitorTexts enum value into a string
        /// </summary>
        public static string Localize(VisitorTexts key)
        {
            return GetLocalizer().Localize(key.AsLocalizable());
        }
        public static string Localize(VisitorTexts key, ResourceFormat format)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format));
        }
        public static string Localize(VisitorTexts key, params string[] args)
        {
            return GetLocalizer().Localize(key.AsLocalizable(), args);
        }
        public static string Localize(VisitorTexts key, ResourceFormat format, params string[] args)
        {
            return GetLocalizer().Localize(ApplyFormat(key.AsLocalizable(), format), args);
        }

        /// <summary>
        /// Only registered enum types are accepted; any other type throws KeyNotFoundException from
        /// the resource-class map.
        /// </summary>
        public static Localizable ConvertToLocalizable(object localizationEnum)
        {
            if (localizationEnum == null)
                throw new ArgumentNullException("localizationEnum");

            return LocalizationInternals.CreateLocalizable(localizationEnum);
        }

        /// <summary>
        /// enumName is not checked against the enum's members, and a null type throws
        /// ArgumentNullException from the dictionary lookup rather than from a named check.
        /// </summary>
        public static Localizable ConvertToLocalizable(Type type, string enumName)
        {
            if (enumName == null)
                throw new ArgumentNullException("enumName");

            return LocalizationInternals.CreateLocalizable(type, enumName);
        }

        private static Localizable ApplyFormat(Localizable localizable, ResourceFormat resourceFormat)
        {
            if (resourceFormat == ResourceFormat.Uncapitalized)
                return localizable.Uncapitalized();

            if (resourceFormat == ResourceFormat.Capitalized)
                return localizable.Capitalized();

            return localizable;
        }
    }
}
