/*
 * Marker attribute for properties kept out of the configuration dictionary.
 */
using System;

namespace CalteRo
{
    public class NonCalendarUserConfigurationKeyAttribute : Attribute { }
}
