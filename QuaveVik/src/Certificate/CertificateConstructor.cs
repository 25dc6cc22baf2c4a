/*
 * Checks whether a certificate is inside its validity window, and creates an endpoint certificate
 * issued by a freshly built issuer. The endpoint's PFX, protected by the configured secret, is
 * written to the configured certificate path.
 */
using Core;
using System;
using System.Security.Cryptography.X509Certificates;

namespace QuaveVik.Certificate
{

    internal static class CertificateConstructor
    {
        internal static bool IsValid(X509Certificate2 certificate)
        {
            if (certificate == null)
                return false;

            // Both bounds are inclusive; NotBefore and NotAfter are reported in local time, so
            // they are compared against DateTime.Now on the same clock.
            var now = System.DateTime.Now;
            return (now >= certificate.NotBefore) && (now <= certificate.NotAfter);
        }

        internal static X509Certificate2 GenerateAndSaveCertificate()
        {
            try
            {
                // Generate a new certificate.
                var issuer = new X509Certificate2Builder
                {
                    SubjectName = "CN=Example Host Manager",
                }.Build();

                var endpointBuilder = new X509Certificate2Builder
                {
                    SubjectName = "CN=Example Host Manager API",
                    Issuer = issuer,
                    Intermediate = false,
                    PfxPassword = Globals.McssSettings.CertificateSecret
                };
                // The PFX bytes written below come from the builder after Build, so the write must
                // follow this call.
                var endpoint = endpointBuilder.Build();

                // Save it to disk with the private key.
                File.WriteAllBytes(Globals.PathCertificateFile, endpointBuilder.Pfx);

                return endpoint;
            }
            catch (Exception e)
            {
                Logging.Logger.Fatal(e, "Could not generate/save certificate.", "EndpointConstructor");

                // Any failure while building or writing is logged as fatal and yields null, so
                // callers must check the result.
                return null;
            }
        }
    }
}
