/*
 * An immutable reference to a localized string: its resource class, its key and how its first
 * letter is cased.
 */
namespace Tallerel.Localization
{
    public class Localizable
    {
        private Localizable(string resourceClassName, string key, ResourceFormat format)
        {
            ResourceClassName = resourceClassName;
            Key = key;
            Format = format;
        }

        public string ResourceClassName { get; }

        public string Key { get; }

        public ResourceFormat Format { get; }

        public static Localizable Create(string resourceClassName, string key)
        {
            return new Localizable(resourceClassName, key, ResourceFormat.Default);
        }

        /// <summary>
        /// Returns a new instance with the same class and key, and the original keeps its format.
        /// One shared Localizable can therefore be cased differently at each use.
        /// </summary>
        public Localizable Capitalized()
        {
            return new Localizable(ResourceClassName, Key, ResourceFormat.Capitalized);
        }

        public Localizable Uncapitalized()
        {
            return new Localizable(ResourceClassName, Key, ResourceFormat.Uncapitalized);
        }
    }
}
