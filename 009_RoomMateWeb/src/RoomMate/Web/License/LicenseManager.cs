/*
 * Loads a tenant's license with in-memory caching and writes new partner or trial license files.
 * Load caches by license path with a file change monitor, so edits to the file evict the entry,
 * and Save also removes the entry after writing. Both generators build a shared XML skeleton in
 * CreateLicense, add an expiry date and screen limits under CustomData, then call Save.
 */
using SyreTor;
using SyreTor.Services;
using RoomMate.Web.Tenancy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Caching;
using System.Xml.Linq;
using Tallerel.IO;

namespace RoomMate.Web.License
{
    public static class LicenseManager
    {
        public static ApplicationLicense Load(Tenant tenant)
        {
            FilePath licensePath = tenant.GetFilePath("Tallerel.lic");

            // Entries are keyed by the license path, so each tenant's file has its own cache
            // entry.
            ApplicationLicense license = MemoryCache.Default[licensePath] as ApplicationLicense;
            if (license != null)
            {
                return license;
            }

            // Metadata records whether the file was found and valid; a license object is built
            // either way and carries those flags.
            LicenseData data = LicenseData.Load(licensePath, out var metadata);

            license = new ApplicationLicense(tenant.GetApplicationStatistics(), data)
            {
                LicensePath = licensePath,
                IsLicenseFileFound = metadata.IsLicenseFileFound,
                IsLicenseFileValid = metadata.IsLicenseFileValid
            };

            // A missing file is not cached, so the next call tries to load it again.
            if (File.Exists(licensePath))
            {
                CacheItemPolicy policy = new CacheItemPolicy();
                policy.ChangeMonitors.Add(new HostFileChangeMonitor(new List<string> { licensePath }));
                MemoryCache.Default.Set(licensePath, license, policy);
            }

            return license;
        }

        public static void GenerateSalesPartnerLicenseFile(FilePath licenseFilePath)
        {
            XDocument document = CreateLicense("Partner License");
            // Expiry is today's UTC date at midnight plus the partner duration; with a 30-day
            // duration, a file issued at any hour on day 1 expires at the start of day 31.
            document.Root?.Add(new XElement("ExpirationDate", DateTime.UtcNow.Date.Add(Constants.PartnerLicenseDuration)));

            // Partner licenses allow ten each of reception, room and area screens, stored as text
            // values.
            document.Root?.Element("CustomData")?.Add(new[]
            {
                new XElement("Item",
                    new XElement("Key", "MaxReceptionScreens"),
                    new XElement("Value", "10")),
                new XElement("Item",
                    new XElement("Key", "MaxRoomScreens"),
                    new XElement("Value", "10")),
                new XElement("Item",
                    new XElement("Key", "MaxAreaScreens"),
                    new XElement("Value", "10")),
            });

            Save(document, licenseFilePath);
        }

        public static void GenerateTrialLicenseFile(FilePath licenseFilePath, TimeSpan validFor)
        {
            // Zero or negative durations are rejected before anything is written.
            if(validFor <= TimeSpan.Zero)
            {
                throw new ArgumentException("Invalid duration: " + validFor);
            }

            XDocument document = CreateLicense("Trial License");
            document.Root?.Add(new XElement("ExpirationDate", DateTime.UtcNow.Date.Add(validFor)));

            // Trial licenses set MaxRoomScreens to 0 and set no reception or area limit.
            document.Root?.Element("CustomData")?.Add(new XElement("Item",
                                                            new XElement("Key", "MaxRoomScreens"),
                                                            new XElement("Value", "0"))
                                                    );

            Save(document, licenseFilePath);
        }

        /// <summary>
        /// CustomData is left empty here, which is why both generators look it up by name to fill
        /// it.
        /// </summary>
        private static XDocument CreateLicense(string licenseName)
        {
            var document = new XDocument();
            var root = new XElement("License");
            document.Add(root);

            root.Add(new XElement("CreationDate", DateTime.UtcNow));
            root.Add(new XElement("ModificationDate", DateTime.UtcNow));

            root.Add(new XElement("Issuer",
                            new XElement("FullName", "Example Vendor ApS"),
                            new XElement("Email", "helpdesk@vendor.example"),
                            new XElement("Url", "https://www.vendor.example"))
                    );

            root.Add(new XElement("CustomData"));

            root.Add(new XElement("Modules",
                        new XElement("Module",
                            new XElement("Name", "ScreenInteractivityModule"),
                            new XElement("Value", "True"))
                    ));

            root.Add(new XElement("User",
                            new XElement("Name", licenseName)
                    ));
            return document;
        }

        private static void Save(XDocument document, FilePath licenseFilePath)
        {
            using (Stream stream = licenseFilePath.OpenWrite())
            {
                document.Save(stream);
            }
            MemoryCache.Default.Remove(licenseFilePath); // Mono's HostFileChangeMonitor never signals the change
        }
    }
}
