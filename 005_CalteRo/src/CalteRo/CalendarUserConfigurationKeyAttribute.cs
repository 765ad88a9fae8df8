/*
 * Attribute naming the user configuration dictionary key for a property; a null key throws
 * ArgumentNullException.
 */
using System;

namespace CalteRo
{
    public class CalendarUserConfigurationKeyAttribute : Attribute
    {
        public string Key { get; private set; }

        public CalendarUserConfigurationKeyAttribute(string key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            Key = key;
        }
    }
}
