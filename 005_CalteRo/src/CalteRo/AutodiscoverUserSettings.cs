/*
 * Holds the result of an Autodiscover user-settings lookup: a success flag, the error code, the
 * settings by name, and when they were retrieved.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace CalteRo
{
    internal class AutodiscoverUserSettings
    {
        public bool AutodiscoverRequestSucceeded { get; set; }
        public AutodiscoverErrorCode Error { get; set; }
        public IDictionary<UserSettingName, object> Settings { get; set; }
        public DateTime RetrievedAt { get; set; }
    }
}
