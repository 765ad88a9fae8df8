using System.Globalization;

namespace Tallerel.Localization
{
    public abstract class LanguageBase
    {
        public abstract int Id { get; set; }

        public abstract string LanguageCode { get; set; }

        public abstract string Name { get; set; }

        public abstract string LocalizedName { get; }

        /// <summary>
        /// Throws CultureNotFoundException for an unknown LanguageCode.
        /// </summary>
        public CultureInfo Culture => CultureInfo.GetCultureInfo(LanguageCode);

        // The language's English name without region or script, e.g. "Norwegian" for nb-NO.
        public string EnglishLanguageName => Culture.EnglishName.Split(' ', ',', '(')[0];
    }
}
