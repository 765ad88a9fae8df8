/*
 * Pairs a server build number with the EWS API version enum; the constructor rejects a null build
 * number, and ToString prints both together.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public class ExchangeServerVersion
    {
        public Version Version { get; set; }

        public ExchangeVersion ApiVersion { get; set; }

        public ExchangeServerVersion(Version version, ExchangeVersion apiVersion)
        {
            // Only the constructor checks for null; the public setter can still assign null later,
            // so ToString guards Version with the null-conditional operator.
            if (version == null) throw new ArgumentNullException("version");

            this.Version = version;
            this.ApiVersion = apiVersion;
        }

        public override string ToString()
        {
            return Version?.ToString() + " (API version: " + ApiVersion.ToString() + ")";
        }
    }
}
