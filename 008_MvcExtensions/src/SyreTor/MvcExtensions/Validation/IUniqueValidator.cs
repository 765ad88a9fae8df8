/*
 * Contract for checking that a value is unique for a target.
 */
namespace SyreTor.MvcExtensions.Validation
{
    public interface IUniqueValidator
    {
        string ErrorMessage { get; }
        bool IsUnique( object target, object value );
    }
}
