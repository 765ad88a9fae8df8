/*
 * Checks whether a key file can be used for Google Apps authentication. A file whose extension
 * ends in "json" passes on its name alone; otherwise its bytes must load as an X509 certificate
 * with a fixed password.
 */
using Tallerel;
using Tallerel.IO;

using System;
using System.Security.Cryptography.X509Certificates;

namespace RoomMate.Web.Domain
{
    public static class GoogleAppsFunctions
    {
        public static bool VerifyPrivateKey(FilePath privateKeyFilePath)
        {
            // Verify the key is a psuedo private key we can authenticate with
            // Would prefer jsonCert as it is the most current method of authenticating google apps accts
            if (IsJsonCertificate(privateKeyFilePath))
            {
                return true;
            }

            if (TryCreateCertificateFromPrivateKey(privateKeyFilePath, out _))
            {
                return true;
            }

            return false;
        }

        public static bool IsJsonCertificate(FilePath priveKeyFilePath)
        {
            // The suffix test on the extension is case-sensitive, so ".JSON" falls through to the
            // certificate attempt.
            return priveKeyFilePath.GetExtension().EndsWith("json");
        }

        public static bool TryCreateCertificateFromPrivateKey(FilePath privateKeyFilePath, out X509Certificate2 certificate)
        {
            try
            {
                certificate = new X509Certificate2(
                    privateKeyFilePath.ReadAllBytes(),
                    "notasecret",
                    X509KeyStorageFlags.Exportable);

                return true;
            }
            catch (Exception ex)
            {
                // Any load failure is logged with the file path and reported as false with a null
                // certificate, rather than thrown.
                Log.Error(UncategorizedLogEvents.Uncategorized_330,
                    "Could not create X509Certificate2 from private key file: " + privateKeyFilePath.Path, ex);
                certificate = null;
                return false;
            }
        }
    }
}
