/*
 * Validates a whole object by reading two of its properties by name through TypeDescriptor and
 * requiring their values to be equal. The error message names both properties.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace SyreTor.MvcExtensions
{
    /// <summary>Two properties of the object must hold equal values, e.g. a password and its repetition.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class PropertiesMustMatchAttribute : ValidationAttribute
    {
        private const string DefaultErrorMessage = "'{0}' and '{1}' do not match.";
        /// <summary>
        /// Each instance gets its own key object, so no two attributes of this type ever share a
        /// TypeId.
        /// </summary>
        private readonly object _typeId = new object();

        public PropertiesMustMatchAttribute(string originalProperty, string confirmProperty)
            : base(DefaultErrorMessage)
        {
            OriginalProperty = originalProperty;
            ConfirmProperty = confirmProperty;
        }

        public string OriginalProperty { get; }

        public string ConfirmProperty { get; }

        // several of these may stand on one class
        public override object TypeId => _typeId;

        public override string FormatErrorMessage(string name)
        {
            return string.Format(CultureInfo.CurrentUICulture, ErrorMessageString, OriginalProperty, ConfirmProperty);
        }

        public override bool IsValid(object value)
        {
            // A null object has nothing to compare, so it passes.
            if (value == null)
                return true;

            var properties = TypeDescriptor.GetProperties(value);
            // Names are matched ignoring case. A missing property yields null, so two missing
            // properties, or a missing one and a null value, count as matching.
            var originalValue = properties.Find(OriginalProperty, true)?.GetValue(value);
            var confirmValue = properties.Find(ConfirmProperty, true)?.GetValue(value);
            // object.Equals uses the values' own equality, so two distinct strings with the same
            // text match.
            return Equals(originalValue, confirmValue);
        }
    }
}
