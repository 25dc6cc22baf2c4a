using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System.Security.Cryptography.X509Certificates;

namespace QuaveVik.Certificate
{
    /// <summary>
    /// Builds an RSA certificate with an exportable private key, valid from yesterday for two
    /// years. Without an Issuer it signs itself and may sign others; with one, the issuer's key
    /// signs it.
    /// </summary>
    internal class X509Certificate2Builder
    {
        public string SubjectName { get; set; }

        public X509Certificate2? Issuer { get; set; }

        /// <summary>
        /// Whether the certificate may sign other certificates.
        /// </summary>
        public bool Intermediate { get; set; } = true;

        /// <summary>
        /// The password that Pfx is saved with.
        /// </summary>
        public string PfxPassword { get; set; } = "transfer";

        /// <summary>
        /// The last built certificate with its private key, as PKCS#12. Mono's own export loses the
        /// key of some certificates, so this is the form to save.
        /// </summary>
        public byte[] Pfx { get; private set; }

        public X509Certificate2 Build()
        {
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, 2048));
            var keyPair = keyGenerator.GenerateKeyPair();

            var subject = new X509Name(SubjectName);
            var signingKey = Issuer == null ? keyPair.Private : DotNetUtilities.GetKeyPair(Issuer.PrivateKey).Private;

            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
            generator.SetSubjectDN(subject);
            generator.SetIssuerDN(Issuer == null ? subject : new X509Name(Issuer.Subject));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(2));
            generator.SetPublicKey(keyPair.Public);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(Intermediate));
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", signingKey, random));

            // Through PKCS#12, so the .NET certificate carries its private key.
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(keyPair.Private), new[] { new X509CertificateEntry(certificate) });
            using var pfx = new MemoryStream();
            store.Save(pfx, PfxPassword.ToCharArray(), random);
            Pfx = pfx.ToArray();
            return new X509Certificate2(Pfx, PfxPassword, X509KeyStorageFlags.Exportable);
        }
    }
}
