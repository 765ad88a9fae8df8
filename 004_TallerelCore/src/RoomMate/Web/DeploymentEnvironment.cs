/*
 * Reads deployment flags from App_Data/DeploymentSettings.xml under the application base
 * directory, loading it once on first use. A key found in that file wins, and any other key falls
 * back to AppConfiguration with the caller's default, which is false for both bool properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Tallerel.Configuration;
using Tallerel.Serialization;

namespace RoomMate.Web
{
    public static class DeploymentEnvironment
    {
        private static readonly Lazy<Dictionary<string, string>> Settings = new Lazy<Dictionary<string, string>>(LoadSettings);

        public static bool IsMultiTenantHostingEnvironment => GetConfigurationSettingValue("IsMultiTenantHostingEnvironment", false);

        public static bool IsRunningInDevelopment => GetConfigurationSettingValue("DevelopmentMode", false);

        public static T GetConfigurationSettingValue<T>(string key, T defaultValue = default)
        {
            return Settings.Value.TryGetValue(key, out var value)
                ? AppConfiguration.ConvertValue<T>(value)
                : AppConfiguration.GetSetting(key, defaultValue);
        }

        private static Dictionary<string, string> LoadSettings()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "DeploymentSettings.xml");
            // Without the file, the dictionary is empty and every lookup falls through to
            // AppConfiguration.
            if (!File.Exists(path))
                return new Dictionary<string, string>();

            using (var stream = File.OpenRead(path))
            using (var reader = XmlReader.Create(stream, Serializer.DefaultXmlReaderSettings))
            {
                // Each child of the root becomes one entry from its name and value attributes, so
                // a repeated name or a missing attribute makes loading throw.
                return XDocument.Load(reader).Root.Elements().ToDictionary(e => e.Attribute("name").Value, e => e.Attribute("value").Value);
            }
        }
    }
}
