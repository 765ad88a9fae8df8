/*
 * An attribute that holds either a literal help text or a Helps key with up to two Buttons keys.
 * GetValue turns it into display text: a literal text wins, otherwise the Helps entry is localized
 * with the localized button texts as its format arguments.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace SyreTor.Localization
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class LocalizedHelpAttribute : DescriptionAttribute
    {
        public string HelpText { get; private set; }

        public Helps Help { get; private set; }

        public Buttons? Button1 { get; private set; }

        public Buttons? Button2 { get; private set; }

        public LocalizedHelpAttribute(string helpText)
        {
            HelpText = helpText;
        }

        public LocalizedHelpAttribute(Helps help)
        {
            Help = help;
        }

        public LocalizedHelpAttribute(Helps help, Buttons button)
        {
            Help = help;
            Button1 = button;
        }

        public LocalizedHelpAttribute(Helps help, Buttons button1, Buttons button2)
        {
            Help = help;
            Button1 = button1;
            Button2 = button2;
        }

        /// <summary>
        /// Returns no arguments here. A subclass can override it to supply format arguments, which
        /// are used only when neither button is set.
        /// </summary>
        protected virtual string[] GetArguments()
        {
            return new string[] { };
        }

        public static string GetValue(LocalizedHelpAttribute attribute)
        {
            if (attribute.HelpText != null)
                return attribute.HelpText;

            if (!attribute.Button1.HasValue && !attribute.Button2.HasValue)
                return Localizer.Localize(attribute.Help, attribute.GetArguments());

            // The earlier check returned when both buttons were empty, so reaching here without
            // Button2 means Button1 is set.
            if (!attribute.Button2.HasValue)
                return Localizer.Localize(attribute.Help, Localizer.Localize(attribute.Button1));

            return Localizer.Localize(attribute.Help, Localizer.Localize(attribute.Button1), Localizer.Localize(attribute.Button2));
        }
    }

}
