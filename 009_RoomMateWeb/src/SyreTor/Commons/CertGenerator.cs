using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;

namespace SyreTor.Commons
{
    /// <summary>
    /// Self-signed certificates (RSA 2048, SHA-256), e.g. the one an Exchange Online app registration trusts for the
    /// OAuth sign-in. Made with BouncyCastle: .NET Framework's CertificateRequest is not implemented by Mono.
    /// </summary>
    public static class CertGenerator
    {
        /// <summary>
        /// A new certificate with its private key, for <paramref name="subjectName"/> (an X.500 name such as
        /// "CN=Name, OU=Unit, O=Org"; a first part without a key is the common name), valid from yesterday until
        /// <paramref name="expirationDate"/>; <paramref name="password"/> protects its key when exported.
        /// </summary>
        public static X509Certificate2 CreateSelfSignedCertificate(string subjectName, string password, DateTime expirationDate, X509KeyStorageFlags storageFlags)
        {
            // One generator serves the key, the serial number and the PKCS#12 encryption.
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, 2048));
            var keyPair = keyGenerator.GenerateKeyPair();

            var name = new X509Name(true, ToDistinguishedName(subjectName)); // encoded last part first, as Windows does: read back as written
            var generator = new X509V3CertificateGenerator();
            // A random serial in [1, long.MaxValue], so it is positive and at most eight bytes.
            generator.SetSerialNumber(BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(long.MaxValue), random));
            // Issuer equals subject: the certificate is signed by its own key.
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            // Starts at midnight UTC a day back, so machines whose clocks run behind accept it at
            // once.
            generator.SetNotBefore(DateTime.UtcNow.Date.AddDays(-1));
            // An Unspecified Kind is treated as local time by ToUniversalTime.
            generator.SetNotAfter(expirationDate.ToUniversalTime());
            generator.SetPublicKey(keyPair.Public);
            // Critical and not a CA, so the certificate cannot sign other certificates.
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private, random));

            var store = new Pkcs12StoreBuilder().Build();
            var certificateEntry = new X509CertificateEntry(certificate);
            const string alias = "certificate";
            store.SetCertificateEntry(alias, certificateEntry);
            // Key and certificate share one alias, so the X509Certificate2 loaded below carries
            // the private key.
            store.SetKeyEntry(alias, new AsymmetricKeyEntry(keyPair.Private), new[] { certificateEntry });

            using (var pfx = new MemoryStream())
            {
                store.Save(pfx, (password ?? string.Empty).ToCharArray(), random);
                return new X509Certificate2(pfx.ToArray(), password, storageFlags);
            }
        }

        /// <summary>The certificate without its private key (DER, a .cer file), to hand to the party that must trust it.</summary>
        public static byte[] GetPublicCertificateBytes(X509Certificate2 certificate, string password)
        {
            return certificate.Export(X509ContentType.Cert);
        }

        /// <summary>
        /// Normalises the subject: empty parts are dropped, keys upper-cased, and a keyless first
        /// part becomes CN. For example "Room, ou = IT" becomes "CN=Room, OU=IT". Since every comma
        /// splits, a value cannot contain one. Null or blank text throws.
        /// </summary>
        internal static string ToDistinguishedName(string subjectName)
        {
            var parts = (subjectName ?? string.Empty).Split(',').Select(part => part.Trim()).Where(part => part.Length > 0).ToList();
            if (parts.Count == 0)
                throw new ArgumentException("A certificate needs a subject name", nameof(subjectName));

            return string.Join(", ", parts.Select((part, index) =>
            {
                var equals = part.IndexOf('=');
                if (equals < 0)
                    return index == 0 ? "CN=" + part : throw new ArgumentException("Expected KEY=value in the subject name: " + part, nameof(subjectName));
                return part.Substring(0, equals).Trim().ToUpperInvariant() + "=" + part.Substring(equals + 1).Trim();
            }));
        }
    }
}
