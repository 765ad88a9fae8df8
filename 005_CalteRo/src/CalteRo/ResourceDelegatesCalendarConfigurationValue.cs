/*
 * Setting holding a list of email addresses, empty by default. Its dictionary write always throws,
 * so writers of the configuration dictionary must skip it.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    public class ResourceDelegatesCalendarConfigurationValue : CalendarConfigurationValue<EmailAddress[]>
    {
        public ResourceDelegatesCalendarConfigurationValue() : base(new EmailAddress[0]) { }

        internal override void UpdateUserConfiguration(string key, UserConfigurationDictionary configurationDictionary)
        {
            throw new InvalidOperationException("This method shouldn't be invoked, as its configuration value cannot be updated. Moreover, it isn't stored in the calendar's associated UserConfiguration object");
        }
    }
}
