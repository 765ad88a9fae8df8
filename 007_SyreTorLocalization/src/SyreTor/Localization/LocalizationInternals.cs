using System.Resources;

namespace SyreTor.Localization
{
    using System;
    using System.Collections.Generic;
    using Tallerel.Localization;

    /// <summary>
    /// Non-public functions
    /// </summary>
    internal static class LocalizationInternals
    {
        /// <summary>
        /// List of enums which represent resources that can be handled by the Localizer class
        /// </summary>
        internal static readonly List<Type> LocalizationEnums = new List<Type>()
        {
            typeof(Buttons),
            typeof(Dialogs),
            typeof(Emails),
            typeof(Labels),
            typeof(Menus),
            typeof(Messages),
            typeof(Terms),
            typeof(ToolTips),
            typeof(Helps),
            typeof(ScreenTexts),
            typeof(Javascripts),
            typeof(SplashScreens),
            typeof(VisitorTexts)
        };

        /// <summary>
        /// Map of enum type to resource class which stores values for this enum type.
        /// </summary>
        internal static readonly Dictionary<Type, string> EnumTypeToResourceClassNameMap =
            new Dictionary<Type, string>();

        /// <summary>
        /// Returns True if the given object is a valid localization enum
        /// </summary>
        internal static bool IsLocalizationEnum(object obj)
        {
            // Only the exact runtime type matches, so a boxed integer is never accepted; a null
            // argument throws NullReferenceException here.
            Type t = obj.GetType();
            return LocalizationEnums.Contains(t);
        }

        /// <summary>
        /// Returns True if the given enum type is valid
        /// </summary>
        /// <param name="typeObj"></param>
        internal static bool IsLocalizationEnum(Type typeObj)
        {
            return LocalizationEnums.Contains(typeObj);
        }

        /// <summary>
        /// Create Map of enum type to resource class which stores values for this enum type.
        /// </summary>
        static LocalizationInternals()
        {
            // Add throws if a type is listed twice, and any failure in the name lookup aborts the
            // whole type initializer.
            LocalizationEnums.ForEach(enumType => EnumTypeToResourceClassNameMap.Add(enumType, GetResourceClassNameFor(enumType)));
        }

        /// <summary>
        /// Returns Resources class name for given enum type.
        /// The idea is that we'll have a set of lookup enums, for example (Buttons), that has a specific corresponding ButtonsResource.resx
        /// This method returns just the name of the ButtonsResources.
        /// There must a corresponding entry in the LocalizationEnums that specifies Buttons as a lookup resource.
        /// </summary>
        private static string GetResourceClassNameFor(Type localizationEnumType)
        {
            // Drops the last character of the enum name and appends Resources, so Buttons becomes
            // <namespace>.Resources.ButtonResources. The name is not assembly-qualified, so
            // Type.GetType searches only the calling assembly and mscorlib. A missing class yields
            // null, and reading AssemblyQualifiedName then throws.
            return Type.GetType(localizationEnumType.Namespace + ".Resources."
                + localizationEnumType.Name.Substring(0, localizationEnumType.Name.Length - 1) + "Resources").AssemblyQualifiedName;
        }

        /// <summary>
        /// Allows a single Resource file to be used for multiple localization enum types
        /// </summary>
        internal static Localizable CreateLocalizable(object localizationEnum)
        {
            Type type = localizationEnum.GetType();
            // Enum.GetName returns null for an undefined value, and an unregistered enum type
            // throws KeyNotFoundException from the map.
            return Localizable.Create(EnumTypeToResourceClassNameMap[type], Enum.GetName(type, localizationEnum));
        }

        internal static Localizable CreateLocalizable(Type type, string enumName)
        {
            return Localizable.Create(EnumTypeToResourceClassNameMap[type], enumName);
        }
    }

    internal static class LocalizationInternals<T>
    {
        /// <summary>
        /// Pre-load a cache of the Localizable objects to avoid reflection calls during page runtime
        /// </summary>
        internal static readonly Dictionary<T, Localizable> Cache = new Dictionary<T, Localizable>();

        static LocalizationInternals()
        {
            // Uses indexer assignment rather than Add, so members sharing one numeric value don't
            // throw and collapse into a single entry.
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                LocalizationInternals<T>.Cache[value] = LocalizationInternals.CreateLocalizable(value);
            }
        }
    }
}
