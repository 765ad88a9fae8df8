using System;

namespace Tallerel
{
    /// <summary>
    /// The result of reading a member through <see cref="SafeMemberAccessExtensions.SafeMemberAccess{TObject,TValue}"/>:
    /// the value, or the exception that reading it threw. Converts to the value (its default after an error).
    /// </summary>
    public class SafeMemberValue<TObject, TValue>
    {
        /// <summary>
        /// Exception stays null here, so HasError is false even when the value is null.
        /// </summary>
        public SafeMemberValue(TObject source, TValue value)
        {
            Source = source;
            Value = value;
        }

        /// <summary>
        /// The exception is required, so this result always reports HasError; Value keeps its
        /// default.
        /// </summary>
        public SafeMemberValue(TObject source, Exception exception)
        {
            Source = source;
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));
        }

        public TObject Source { get; }

        public TValue Value { get; }

        public Exception Exception { get; }

        public bool HasError => Exception != null;

        /// <summary>
        /// A null wrapper converts to the default as well, so callers can convert without a null
        /// check.
        /// </summary>
        public static implicit operator TValue(SafeMemberValue<TObject, TValue> value) => value == null ? default(TValue) : value.Value;

        /// <summary>
        /// An error shows as "?" so a list entry still renders. A null value gives an empty string.
        /// </summary>
        public override string ToString() => HasError ? "?" : Convert.ToString(Value);
    }

    public static class SafeMemberAccessExtensions
    {
        /// <summary>Reads a member of <paramref name="source"/> without letting an exception out (e.g. for an admin list where one broken entry must not break the page).</summary>
        public static SafeMemberValue<TObject, TValue> SafeMemberAccess<TObject, TValue>(this TObject source, Func<TObject, TValue> accessor)
        {
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            // Every exception is caught, including one the accessor throws for a null source.
            try
            {
                return new SafeMemberValue<TObject, TValue>(source, accessor(source));
            }
            catch (Exception e)
            {
                return new SafeMemberValue<TObject, TValue>(source, e);
            }
        }
    }
}
