/*
 * AutoMapper converter that flattens a RawConfiguration into key/value entities, one per public
 * property with a usable value, using the property name as key. DateTime values go through
 * ConvertToDateTimeOffsetString, byte arrays become hex, and everything else goes through
 * Convert.ToString. Null properties and empty byte arrays give no entity, so reading back through
 * RawConfigurationEntityConverter leaves them at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AutoMapper;
using SyreTor.Models;
using RoomMate.Web.Models.Entities;
using Tallerel.Utils;

namespace RoomMate.Web
{
    public class RawConfigurationConverter : ITypeConverter<RawConfiguration, List<RawConfigurationEntity>>
    {
        public List<RawConfigurationEntity> Convert(RawConfiguration source, List<RawConfigurationEntity> destination, ResolutionContext context)
        {
            // Entities are appended to a list that is passed in, so a reused list keeps its
            // earlier entries.
            destination = destination ?? new List<RawConfigurationEntity>();
            Type configType = source.GetType();

            foreach (PropertyInfo propInfo in configType.GetProperties())
            {
                object value = propInfo.GetValue(source);
                if (value == null)
                {
                    continue;
                }

                string keyStringValue = null;
                if (propInfo.PropertyType == typeof(DateTime))
                {
                    keyStringValue = RawConfigurationEntity.ConvertToDateTimeOffsetString((DateTime)value);
                }
                else if (propInfo.PropertyType == typeof(byte[]))
                {
                    byte[] hash = (byte[])value;
                    // An empty array is skipped like null, so it reads back as the default rather
                    // than as an empty array.
                    if (hash.Length == 0)
                    {
                        continue;
                    }

                    keyStringValue = ByteUtils.ConvertBytesToHex(hash);
                }
                else
                {
                    // For example, a bool becomes "True" or "False", which Boolean.Parse accepts
                    // when the entity is read back.
                    keyStringValue = System.Convert.ToString(value);
                }
                

                // Guards against a ToString override that returns null.
                if (keyStringValue != null)
                {
                    destination.Add(new RawConfigurationEntity
                                    {
                                        Key = propInfo.Name,
                                        Value = keyStringValue
                                    });
                }
            }

            return destination;
        }
    }
}
