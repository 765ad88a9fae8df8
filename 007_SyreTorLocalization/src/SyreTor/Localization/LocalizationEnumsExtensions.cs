namespace SyreTor.Localization
{
    using Tallerel.Localization;

    /// <summary>
    /// Handle custom enum types which implement resources
    /// </summary>
    public static class LocalizationEnumsExtensions
    {
        /// <summary>
        /// Returns a Localizable object, initialized with the localization text, for a given Labels enum value.
        /// </summary>
        public static Localizable AsLocalizable(this Labels label)
        {
            // The first call for an enum type runs the static constructor of
            // LocalizationInternals<T>, which builds entries for every member at once; a failure
            // there surfaces as TypeInitializationException on this and every later call.
            return LocalizationInternals<Labels>.Cache[label];
        }

        /// <summary>
        /// Returns a Localizable object, initialized with the localization text, for a given Messages enum value.
        /// </summary>
        public static Localizable AsLocalizable(this Messages message)
        {
            // Every call returns the same cached instance, so all callers share one Localizable
            // per enum member.
            return LocalizationInternals<Messages>.Cache[message];
        }

        /// <summary>
        /// Returns a Localizable object, initialized with the localization text, for a given Helps enum value.
        /// </summary>
        public static Localizable AsLocalizable(this Helps help)
        {
            // A value cast from an integer that is not a declared member has no entry, and the
            // indexer throws KeyNotFoundException.
            return LocalizationInternals<Helps>.Cache[help];
        }

        /// <summary>
        /// Returns a Localizable object, initialized with the localization text, for a given Menus enum value.
        /// </summary>
        public static Localizable AsLocalizable(this Menus menu)
        {
            return LocalizationInternals<Menus>.Cache[menu];
        }

        /// <summary>
        /// Returns a Localizable object, initialized with the localization text, for a given Terms enum value.
        /// </summary>
        public static Localizable AsLocalizable(this Terms term)
        {
            return LocalizationInternals<Terms>.Cache[term];
        }

        /// <summary>
        /// Returns a Localizable object, initialized with the localization text, for a given Dialogs enum value.
        /// </summary>
        public static Localizable AsLocalizable(this Dialogs dialog)
        {
            return LocalizationInternals<Dialogs>.Cache[dialog];
        }

        /// <summary>
        /// Returns a Localizable object, initialized with the localization text, for a given ToolTips enum value.
        /// </summary>
        public static Localizable AsLocalizable(this ToolTips toolTip)
        {
            return LocalizationInternals<ToolTips>.Cache[toolTip];
        }

        /// <summary>
        /// Returns a Localizable object, initialized with the localization text, for a given Buttons enum value.
        /// </summary>
        public static Localizable AsLocalizable(this Buttons button)
        {
            return LocalizationInternals<Buttons>.Cache[button];
        }


        /// <summary>
        /// Returns a Localizable object, initialized with the localization text, for a given Emails enum value.
        /// </summary>
        public static Localizable AsLocalizable(this Emails email)
        {
            return LocalizationInternals<Emails>.Cache[email];
        }


        /// <summary>
        /// Returns a Localizable object, initialized with the localization text, for a given ScreenTexts enum value.
        /// </summary>
        public static Localizable AsLocalizable(this ScreenTexts screenText)
        {
            return LocalizationInternals<ScreenTexts>.Cache[screenText];
        }


        /// <summary>
        /// Returns a Localizable object, initialized with the localization text, for a given Javascripts enum value.
        /// </summary>
        public static Localizable AsLocalizable(this Javascripts javascript)
        {
            return LocalizationInternals<Javascripts>.Cache[javascript];
        }

        /// <summary>
        /// Returns a Localizable object, initialized with the localization text, for a given SplashScreens enum value.
        /// </summary>
        public static Localizable AsLocalizable(this SplashScreens splashScreen)
        {
            return LocalizationInternals<SplashScreens>.Cache[splashScreen];
        }

        /// <summary>
        /// Returns a Localizable object, initialized with the localization text, for a given VisitorTexts enum value.
        /// </summary>
        public static Localizable AsLocalizable(this VisitorTexts visitorTexts)
        {
            // A new enum type needs an overload here, an entry in
            // LocalizationInternals.LocalizationEnums and a matching Resources class, or the type
            // initializer fails.
            return LocalizationInternals<VisitorTexts>.Cache[visitorTexts];
        }
    }
}
