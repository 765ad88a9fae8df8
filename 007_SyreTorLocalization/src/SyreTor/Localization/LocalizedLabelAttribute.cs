/*
 * A display-name attribute that stores a Labels key and localizes it through Localizer on every
 * DisplayName read, not once at construction.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Tallerel.Localization;

namespace SyreTor.Localization
{
    /// <summary>
    /// For Labels in the UI
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class LocalizedLabelAttribute : DisplayNameAttribute
    {
        public Labels Label { get; private set; }

        public LocalizedLabelAttribute(Labels label)
        {
            Label = label;
        }

        public override string DisplayName
        {
            get
            {
                return Localizer.Localize(Label);
            }
        }
    }

}
