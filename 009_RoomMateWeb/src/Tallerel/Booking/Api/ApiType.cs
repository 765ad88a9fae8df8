/*
 * Generates text documentation for API types and enums by reflection. Enums are listed as
 * number-name pairs. ApiType subclasses are listed as JSON-like blocks of property names and
 * display type names, where types with their own documentation anchor become HTML links. The Type
 * overloads reject anything that is not an ApiType.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text;

namespace Tallerel.Booking.Api
{
    public abstract class ApiType
    {
        public static string GetEnumerationDescription(Type type)
        {
            if (!type.IsEnum)
            {
                throw new ArgumentException("Not an Enum", nameof(type));
            }
            var sb = new StringBuilder();
            sb.AppendLine();
            foreach (var value in Enum.GetValues(type))
            {
                // For an enum member Red with value 1, the line is a tab followed by "1 (= Red)".
                sb.AppendLine("\t" + $"{(int)value} (= {value})");
            }

            return sb.ToString();
        }

        public static string GetTypeDescription<TApiType>() where TApiType : ApiType
        {
            // This generic overload writes no Description comments; only the Type overload below
            // adds them.
            PropertyInfo[] properties = typeof(TApiType).GetPublicProperties();
            var sb = new StringBuilder();
            sb.AppendLine();
            sb.AppendLine("  {");
            foreach (var propertyInfo in properties)
            {
                sb.AppendLine("\t" + $"\"{propertyInfo.Name}\": {GetPropertyTypeDisplayName(propertyInfo.PropertyType)}");
            }

            sb.AppendLine("  }");
            return sb.ToString();
        }

        public static string GetTypeDescription(Type apiType)
        {
            if (!apiType.IsA<ApiType>())
            {
                throw new ArgumentException("Type is not a ApiType", nameof(apiType));
            }
            var properties = apiType.GetPublicProperties();
            var sb = new StringBuilder();
            sb.AppendLine();
            sb.AppendLine("  {");
            foreach (var propertyInfo in properties)
            {
                // A Description attribute becomes a "//" line placed directly above its property.
                var descriptionAttribute = propertyInfo.GetSingleAttribute<DescriptionAttribute>();
                if (descriptionAttribute is not null)
                {
                    sb.AppendLine("\t// " + descriptionAttribute.Description);
                }
                sb.AppendLine("\t" + $"\"{propertyInfo.Name}\": {GetPropertyTypeDisplayName(propertyInfo.PropertyType)}");
            }

            sb.AppendLine("  }");
            return sb.ToString();
        }

        public static string GetRemarks(Type apiType)
        {
            if (!apiType.IsA<ApiType>())
            {
                throw new ArgumentException("Type is not a ApiType", nameof(apiType));
            }

            var remarksAttribute = apiType.GetSingleAttribute<RemarksAttribute>();
            return remarksAttribute is null ? null : remarksAttribute.Value;
        }

        public static bool HasRemarks(Type apiType)
        {
            return GetRemarks(apiType) is not null;
        }

        private static string GetPropertyTypeDisplayName(Type type)
        {

            // For any type named with the Api prefix, the link targets the element type's name and
            // the label drops the first three characters. So ApiRoom[] links to #ApiRoom with the
            // label "Room[]".
            if (type.Name.StartsWith("Api") || (type.IsArray && type.Name.StartsWith("Api")))
            {
                var apiTypeName = type.IsArray ? type.GetElementType().Name : type.Name;
                return $"<a href=\"#{apiTypeName}\">{type.Name.Substring(3)}</a>";
            }

            // A few framework types map to fixed anchors. Nullable DateTime shares the JsDateTime
            // anchor but is labelled with a trailing "?".
            if (type == typeof(DateTimeRangeWithZone))
            {
                return $"<a href=\"#{"Period"}\">{"Period"}</a>";
            }

            if (type == typeof(TimeSpan))
            {
                return $"<a href=\"#{"TimeSpan"}\">{"TimeSpan"}</a>";
            }

            if (type == typeof(DateTime))
            {
                return $"<a href=\"#{"JsDateTime"}\">{"JsDateTime"}</a>";
            }

            if (type == typeof(DateTime?))
            {
                return $"<a href=\"#{"JsDateTime"}\">{"JsDateTime?"}</a>";
            }

            return type.GetPrettyName();
        }
    }
}
