// Stand-in for Azure AD's sign-in service: the https certificate of its loopback server. Azure AD's own
// certificate can't be had here, so the stand-in makes a self-signed one for localhost the first time it
// starts and keeps it (with a PEM copy for `cert-sync --user`) in ~/.config/AzureAdSignIn/.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace AzureAdSignIn
{
    internal static class Certificate
    {
        public static string Folder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AzureAdSignIn"); }
        }

        public static string PemFile
        {
            get { return Path.Combine(Folder, "localhost.crt"); }
        }

        private static string PfxFile
        {
            get { return Path.Combine(Folder, "localhost.pfx"); }
        }

        /// <summary>The kept certificate with its private key; made (and kept) when there is none yet.</summary>
        public static X509Certificate2 LoadOrMake()
        {
            if (!File.Exists(PfxFile))
            {
                Make();
            }
            return new X509Certificate2(PfxFile, string.Empty, X509KeyStorageFlags.Exportable);
        }

        private static void Make()
        {
            var random = new SecureRandom();
            var keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();

            var name = new X509Name("CN=localhost");
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(64, random).Add(BigInteger.One));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(10));
            generator.SetPublicKey(pair.Public);
            generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.DnsName, "localhost")));
            Org.BouncyCastle.X509.X509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private, random));

            Directory.CreateDirectory(Folder);
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("localhost", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(certificate) });
            using (var stream = File.Create(PfxFile))
            {
                store.Save(stream, new char[0], random);
            }
            File.WriteAllText(PemFile, "-----BEGIN CERTIFICATE-----\n"
                + Convert.ToBase64String(certificate.GetEncoded(), Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n")
                + "\n-----END CERTIFICATE-----\n");
        }
    }
}
