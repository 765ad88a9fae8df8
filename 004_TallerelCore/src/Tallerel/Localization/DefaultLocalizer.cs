/*
 * Turns a Localizable into display text. The provider is asked for the resource string in the
 * localizer's culture, and the key itself is used when nothing is found. Any arguments are then
 * formatted in, and last the first letter is cased as the Localizable asks.
 */
using System.Globalization;

namespace Tallerel.Localization
{
    public class DefaultLocalizer : ILocalizer
    {
        private readonly DefaultLocalizationResourceProvider provider;
        private readonly CultureInfo culture;

        public DefaultLocalizer(DefaultLocalizationResourceProvider provider)
            : this(provider, null)
        {
        }

        public DefaultLocalizer(DefaultLocalizationResourceProvider provider, CultureInfo culture)
        {
            this.provider = provider;
            this.culture = culture;
        }

        // Without a culture of its own the localizer follows the UI culture of the calling thread.
        public CultureInfo CurrentCulture => culture ?? CultureInfo.CurrentUICulture;

        public string Localize(Localizable localizable)
        {
            // An empty argument array makes the other overload skip string.Format, so the stored
            // text comes back unchanged except for first-letter casing.
            return Localize(localizable, new string[0]);
        }

        public string Localize(Localizable localizable, params string[] args)
        {
            // The culture is read once, so lookup, formatting and casing all use the same culture
            // within one call.
            CultureInfo current = CurrentCulture;
            string text = provider.GetString(localizable.ResourceClassName, localizable.Key, current) ?? localizable.Key;
            // Text without arguments never goes through string.Format, so literal braces in it
            // cannot cause a FormatException.
            if (args != null && args.Length > 0)
            {
                text = string.Format(current, text, args);
            }
            return ApplyFormat(text, localizable.Format, current);
        }

        private static string ApplyFormat(string text, ResourceFormat format, CultureInfo culture)
        {
            // Only the first character changes: Capitalized turns "save changes" into "Save
            // changes" and Uncapitalized does the reverse. Casing follows the culture's rules, and
            // empty text is returned as is.
            if (text.Length == 0 || format == ResourceFormat.Default)
                return text;

            string first = text.Substring(0, 1);
            first = format == ResourceFormat.Uncapitalized ? first.ToLower(culture) : first.ToUpper(culture);
            return first + text.Substring(1);
        }
    }
}
