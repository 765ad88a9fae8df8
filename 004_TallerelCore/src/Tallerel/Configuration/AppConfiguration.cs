/*
 * Reads an appSettings entry and converts its text to T with the type's TypeDescriptor converter
 * in the invariant culture. Only a missing key yields the default; an empty value still goes to
 * the converter.
 */
using System.ComponentModel;
using System.Configuration;

namespace Tallerel.Configuration
{
    public static class AppConfiguration
    {
        public static T GetSetting<T>(string key, T defaultValue)
        {
            var value = ConfigurationManager.AppSettings[key];
            return value == null ? defaultValue : ConvertValue<T>(value);
        }

        internal static T ConvertValue<T>(string value) => (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
    }
}
