/*
 * Reads Exchange Web Services connection settings from a database and turns each stored service
 * account into a configuration that can build ready-to-use Exchange clients. LoadFromDatabase
 * reads the shared URL and target version once from the configuration table, then pairs them with
 * every EwsServiceAccount row, decrypting stored secrets. The returned objects are then used to
 * create an ExchangeService or an AutodiscoverService, both authenticated with the account's user
 * name, password and domain.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using Dapper;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using Tallerel.Cryptography;

namespace CalteRo
{
    public class EwsConfiguration
    {
        const string ConfigurationSql = @"SELECT [fieldvalue] FROM [configuration] WHERE [fieldname] = '{0}';";

        public string Url { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }
        public string ClientId { get; set; }
        public string CertificatePassword { get; set; }
        public string TenantId { get; set; }
        /// <summary>
        /// True whenever ClientId holds any non-whitespace text.
        /// </summary>
        public bool UseOAuth => !string.IsNullOrWhiteSpace(ClientId);

        public byte[] Certificate { get; set; }
        public ExchangeVersion Version { get; set; }

        public static IReadOnlyList<EwsConfiguration> LoadFromDatabase(IDbConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }


            // Logs the exact SQL that failed, then rethrows, so callers still get the original
            // exception.
            Func<string, IEnumerable<dynamic>> Execute = (string sql) =>
            {
                try
                {
                    return connection.Query(sql);
                }
                catch (Exception e)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_103, $"An error occurred while attempting to execute SQL statement: '{sql}'", e);
                    throw;
                }
            };
            // Yields null when no EwsUrl row exists; SingleOrDefault throws if more than one row
            // matches.
            var ewsUrl = Execute(string.Format(ConfigurationSql, "EwsUrl")).Select(c => (string)c.fieldvalue).SingleOrDefault();
            // A missing row becomes empty, which selects ExchangeVersionHelper.Latest below.
            var ewsVersion = Execute(string.Format(ConfigurationSql, "EwsTargetVersion")).Select(c => (string)c.fieldvalue).SingleOrDefault() ?? string.Empty;

            var version = !string.IsNullOrEmpty(ewsVersion)
                ? ExchangeVersionHelper.Parse(ewsVersion)
                : ExchangeVersionHelper.Latest;

            // Each account row yields one configuration sharing the same URL and version; an empty
            // password stays empty, and a blank certificate password becomes null without being
            // decrypted.
            var configurations = Execute($"SELECT [UserName],[Password],[Domain],[ClientId],[CertificatePassword],[TenantId],[Certificate] FROM [EwsServiceAccount]")
                .Select(x => new EwsConfiguration
                {
                    Url = ewsUrl,
                    UserName = x.UserName,
                    Password = string.IsNullOrEmpty(x.Password) ? string.Empty : TallerelEncryption.Decrypt(x.Password),
                    Domain = x.Domain,
                    Version = version,
                    ClientId = x.ClientId,
                    CertificatePassword = string.IsNullOrWhiteSpace(x.CertificatePassword) ? null : TallerelEncryption.Decrypt(x.CertificatePassword),
                    TenantId = x.TenantId,
                    Certificate = x.Certificate
                })
                .ToList();

            return configurations;
        }

        public ExchangeService CreateNativeExchangeService()
        {
            // The timeout is 600000 ms (10 minutes); new Uri throws if Url is null, for example
            // when no EwsUrl row was found.
            var service = new ExchangeService(Version, TimeZoneInfo.Utc)
            {
                DateTimePrecision = DateTimePrecision.Milliseconds,
                Timeout = (int)TimeSpan.FromMinutes(10).TotalMilliseconds,
                Url = new Uri(Url)
            };

            service.Credentials = new NetworkCredential(UserName, Password, Domain);
            return service;
        }

        public AutodiscoverService CreateNativeAutodiscoverService()
        {
            var service = new AutodiscoverService(Version)
            {
                RedirectionUrlValidationCallback = url => IsHttpsRedirectionUrl(url),
            };

            service.Credentials = new NetworkCredential(UserName, Password, Domain);
            return service;
        }

        private static bool IsHttpsRedirectionUrl(string redirectionUrl)
        {
            return Uri.TryCreate(redirectionUrl, UriKind.Absolute, out var uri)
                && string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
        }
    }
}
