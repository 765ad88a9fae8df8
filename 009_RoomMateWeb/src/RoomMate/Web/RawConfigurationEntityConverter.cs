/*
 * AutoMapper converter that rebuilds a RawConfiguration from key/value entities. It starts from
 * CreateDefaultConfiguration, so keys that are missing keep their defaults. Each key is matched to
 * a public property by exact name, and unknown keys are skipped. The value is then parsed
 * according to the property type: string, bool or bool?, DateTime in the shared offset format, or
 * hex bytes. Properties of any other type stay at their default even when an entity exists for
 * them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using AutoMapper;
using SyreTor.Models;
using RoomMate.Web.Models.Entities;
using Tallerel.Utils;

namespace RoomMate.Web
{
    public class RawConfigurationEntityConverter : ITypeConverter<List<RawConfigurationEntity>, RawConfiguration>
    {
        public RawConfiguration Convert(List<RawConfigurationEntity> source, RawConfiguration destination, ResolutionContext context)
        {
            RawConfiguration config = RawConfiguration.CreateDefaultConfiguration();
            Type configType = config.GetType();

            foreach (RawConfigurationEntity setting in source)
            {
                PropertyInfo property = configType.GetProperty(setting.Key);
                if (property == null)
                {
                    continue;
                }

                if (property.PropertyType == typeof(string))
                {
                    property.SetValue(config, setting.Value);
                }
                else if (property.PropertyType == typeof(bool?))
                {
                    // Boolean.Parse throws FormatException on text other than true or false in any
                    // casing, which stops the whole conversion.
                    property.SetValue(config, Boolean.Parse(setting.Value));
                }
                else if (property.PropertyType == typeof(bool))
                {
                    property.SetValue(config, Boolean.Parse(setting.Value));
                }
                else if (property.PropertyType == typeof(DateTime))
                {
                    // Parsed with the invariant culture and the exact format used when writing,
                    // then converted back to a DateTime.
                    property.SetValue(config, DateTimeOffset.ParseExact(setting.Value, RawConfigurationEntity.DateTimeOffsetSerializationFormat, CultureInfo.InvariantCulture).ToDateTimeWithKind());
                }
                else if (property.PropertyType == typeof(byte[]))
                {
                    property.SetValue(config, ByteUtils.ConvertHexToBytes(setting.Value));
                }
            }

            return config;
        }
    }
}
