using System;
using System.ComponentModel.DataAnnotations;

namespace SyreTor.MvcExtensions.Validation
{
    /// <summary>
    /// The property's value must not be used by another entity; <see cref="IUniqueValidator"/> of the given type (with a
    /// parameterless constructor) decides, given the object validated (its Id tells which entity it is) and the value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class UniqueAttribute : ValidationAttribute
    {
        public UniqueAttribute(Type validator)
        {
            if (validator == null)
                throw new ArgumentNullException(nameof(validator));
            if (!typeof(IUniqueValidator).IsAssignableFrom(validator))
                throw new ArgumentException(validator + " is no " + nameof(IUniqueValidator), nameof(validator));
            Validator = validator;
        }

        public Type Validator { get; }

        /// <summary>
        /// The context is needed for the object being validated, which the validator receives.
        /// </summary>
        public override bool RequiresValidationContext => true;

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // Null and empty text are not checked, so several entities may leave the value blank.
            if (value == null || value is string text && text.Length == 0)
                return ValidationResult.Success;

            // A new validator is created for each check.
            var validator = (IUniqueValidator)Activator.CreateInstance(Validator);
            if (validator.IsUnique(validationContext.ObjectInstance, value))
                return ValidationResult.Success;

            // A message or resource set on the attribute wins. Otherwise the validator's own
            // message is used.
            var message = string.IsNullOrEmpty(ErrorMessage) && ErrorMessageResourceType == null
                ? validator.ErrorMessage
                : FormatErrorMessage(validationContext.DisplayName);
            // The error is tied to the member when known, so it shows beside that field.
            return new ValidationResult(message, validationContext.MemberName == null ? null : new[] { validationContext.MemberName });
        }
    }
}
