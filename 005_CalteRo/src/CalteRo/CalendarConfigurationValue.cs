/*
 * Wraps a single room calendar setting together with its default and a flag telling whether it was
 * explicitly given. Value returns the default until it is assigned, and assigning marks it
 * specified. Only specified values are written into a UserConfigurationDictionary. Equality and
 * hashing go through the effective value, so a wrapper compares equal to another wrapper or to a
 * raw value holding the same content.
 */
using System;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    public abstract class CalendarConfigurationValueBase
    {
        public bool IsValueSpecified { get; protected set; }

        protected abstract object GetValue();
        protected abstract Type GetValueType();

        /// <summary>
        /// Unspecified settings leave the dictionary untouched. A specified null or empty array
        /// removes the key instead of storing it, so an empty address list deletes its entry.
        /// Anything else overwrites the entry.
        /// </summary>
        internal virtual void UpdateUserConfiguration(string key, UserConfigurationDictionary configurationDictionary)
        {
            if (!IsValueSpecified)
                return;

            var valueType = GetValueType();
            if (valueType.IsArray)
            {
                var array = (Array)GetValue();
                if (array == null || array.Length == 0)
                {
                    configurationDictionary.Remove(key);
                    return;
                }
            }

            configurationDictionary[key] = GetValue();
        }

        public override int GetHashCode()
        {
            var value = GetValue();

            var hashCode = GetType().GetHashCode();

            if (value != null)
                hashCode ^= value.GetHashCode();

            return hashCode;
        }

        public override bool Equals(object obj)
        {
            var value = GetValue();

            // A null argument equals this value only when the effective value is also null.
            if (obj == null && value != null)
                return false;

            var otherValue = obj as CalendarConfigurationValueBase;
            // Unwraps another wrapper so the comparison is on effective values, which may be
            // defaults.
            obj = otherValue != null ? otherValue.GetValue() : obj;

            return Object.Equals(value, obj);
        }
    }

    public class CalendarConfigurationValue<T> : CalendarConfigurationValueBase
    {
        public CalendarConfigurationValue(T defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public T DefaultValue { get; private set; }
        public T Value
        {
            get
            {
                // Until the setter runs, reads fall back to DefaultValue.
                if (!IsValueSpecified)
                    return DefaultValue;

                return _value;
            }
            set
            {
                _value = value;
                // Set even when the assigned value equals the default.
                IsValueSpecified = true;
            }
        }
        private T _value;

        public override string ToString()
        {
            // Checked before IEnumerable because a string is itself a sequence of characters and
            // would otherwise be joined char by char.
            if (Value is string value)
            {
                return value;
            }

            if (Value is System.Collections.IEnumerable list)
            {
                // For example, a string array holding A and B renders as "A, B".
                return string.Join(", ", list.Cast<object>().Select(x => Convert.ToString(x)));
            }

            return Convert.ToString(Value);
        }

        protected override object GetValue()
        {
            return Value;
        }

        protected override Type GetValueType()
        {
            return typeof(T);
        }

        public static implicit operator T(CalendarConfigurationValue<T> value)
        {
            return value.Value;
        }

        public static implicit operator CalendarConfigurationValue<T>(T value)
        {
            // The created wrapper has default(T) as its default and is marked specified, so a
            // converted value is always written and always takes part in specified-only
            // comparisons.
            return new CalendarConfigurationValue<T>(default(T)) { Value = value };
        }
    }
}
