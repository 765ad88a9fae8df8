using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace System
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The public properties of an object (e.g. an anonymous object of HTML attributes) as name/value pairs;
        /// a dictionary is copied as it is, <c>null</c> gives an empty dictionary.
        /// </summary>
        public static IDictionary<string, object> ToDictionary(this object value)
        {
            // Keys ignore case, so "Class" and "class" collapse to one entry and the later value
            // wins.
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            switch (value)
            {
                case null:
                    return result;
                case IDictionary<string, object> dictionary:
                    foreach (var pair in dictionary) result[pair.Key] = pair.Value;
                    return result;
                case IDictionary dictionary:
                    // Convert.ToString turns non-string keys into text. Keys that are equal after
                    // conversion overwrite each other.
                    foreach (DictionaryEntry entry in dictionary) result[Convert.ToString(entry.Key)] = entry.Value;
                    return result;
            }

            // TypeDescriptor also sees properties a custom type descriptor adds.
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(value))
            {
                result[property.Name] = property.GetValue(value);
            }

            return result;
        }
    }
}
