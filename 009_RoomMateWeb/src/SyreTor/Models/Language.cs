/*
 * Defines the fixed set of ten supported languages as frozen, read-only Language entities. Each
 * instance can be changed until Freeze is called; after that, setting Id, LanguageCode or Name
 * throws InvalidOperationException, so callers cannot alter the shared static entries.
 * LocalizedName maps the language's English name to a localization label and returns its
 * translated text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Web;
using Tallerel.Localization;

namespace SyreTor.Models
{
    public class Language : LanguageBase, Tallerel.Persistence.IEntity
    {
        /// <summary>
        /// One-way, since nothing resets the flag; it returns the same instance so it can be
        /// chained after an object initializer.
        /// </summary>
        public Language Freeze()
        {
            _isFrozen = true;
            return this;
        }

        private bool _isFrozen = false;

        public override int Id
        {
            get { return _id; }
            set
            {
                if (_isFrozen)
                    throw new InvalidOperationException("Cannot update 'frozen' language");
                _id = value;
            }
        }

        public override string LanguageCode
        {
            get { return _languageCode; }
            set
            {
                if (_isFrozen) 
                    throw new InvalidOperationException("Cannot update 'frozen' language");
                _languageCode = value;
            }
        }

        public override string Name
        {
            get { return _name; }
            set
            {
                if (_isFrozen)
                    throw new InvalidOperationException("Cannot update 'frozen' language");
                _name = value;
            }
        }

        public override string LocalizedName
        {
            get
            {
                // Parses EnglishLanguageName case-insensitively as a Labels member; Enum.Parse
                // throws if no member has that name.
                return Localization.Localizer.Localize((Localization.Labels)Enum.Parse(typeof(Localization.Labels), this.EnglishLanguageName, true));
            }
        }

        private int _id;
        private string _languageCode;
        private string _name;

        /// <summary>
        /// Each object initializer runs the setters before Freeze, while the entry is still
        /// unfrozen; the ReadOnlyCollection also stops entries being added or replaced.
        /// </summary>
        public static readonly ReadOnlyCollection<Language> Languages = new ReadOnlyCollection<Language>(new List<Language>()
        {
            new Language {Id = 1, Name = "English", LanguageCode = "en-US" }.Freeze(),
            new Language {Id = 2, Name = "Dansk", LanguageCode = "da-DK" }.Freeze(),
            new Language {Id = 3, Name = "Norsk", LanguageCode = "nb-NO" }.Freeze(),
            new Language {Id = 4, Name = "Svensk", LanguageCode = "sv-SE" }.Freeze(),
            new Language {Id = 5, Name = "Deutsch", LanguageCode = "de-DE" }.Freeze(),
            new Language {Id = 6, Name = "Portuguese", LanguageCode = "pt-BR" }.Freeze(),
            new Language {Id = 7, Name = "Français", LanguageCode = "fr" }.Freeze(),
            new Language {Id = 8, Name = "Hebrew", LanguageCode = "he" }.Freeze(),
            new Language {Id = 9, Name = "Spanish", LanguageCode = "es-ES" }.Freeze(),
            new Language {Id = 10, Name = "Nederlands", LanguageCode = "nl-BE" }.Freeze()
        });

        public Language() 
        {
        }
    }
}
