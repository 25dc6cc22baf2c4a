using Core;
using Core.Security;

using Logging;

using QuaveVik.Certificate;

using System.Security.Cryptography.X509Certificates;

namespace QuaveVik.Networking
{
	public static class EndpointConstructor
	{
		/// <summary>
		/// Create the server endpoint(s) and appropriate binding(s), by IP-Address, Port and/or Certificates (SSL/HTTPS)
		/// </summary>
		/// <returns></returns>
		public static ICollection<Endpoint> CreateEndpoints()
		{
			// Every endpoint uses the configured remote access port.
			var port = Globals.McssSettings.RemoteAccessPort;
			var endpoints = new List<Endpoint>
			{
				// The primary endpoint (normalmode)
				new Endpoint("0.0.0.0", port),
			};

			// Configure SSL endpoint(s)
			if (Globals.McssSettings.EnableWebSsl)
			{
				// First time SSL setup
				if (String.IsNullOrEmpty(Globals.McssSettings.CertificateSecret))
				{
					// Generate and save secret.
					Globals.McssSettings.CertificateSecret = Auth.GenerateCertificateSecret();

					// Force regeneration of certificate.
					try { File.Delete(Globals.PathCertificateFile); }
					catch (Exception) { Logger.Warn("Failed to delete cert, secret has changed.", "InternalServer"); }
				}

				// The generated certificate to bind to the host; ensures all IP-Addresses share the same certificate.
				X509Certificate2? certificate = null;

				// Check if certificate exists and is valid
				if (File.Exists(Globals.PathCertificateFile))
				{
					// Loading uses the saved secret as the password; a file saved with another
					// secret fails to load and throws.
					certificate = new(Globals.PathCertificateFile, Globals.McssSettings.CertificateSecret);

					// An invalid certificate is replaced and saved rather than rejected.
					if (!CertificateConstructor.IsValid(certificate))
					{
						// Regen certificate
						certificate = CertificateConstructor.GenerateAndSaveCertificate();
					}
				}
				else
				{
					// Create and save a new certificate
					certificate = CertificateConstructor.GenerateAndSaveCertificate();
				}

				// Bind certificate to endpoints for assembling
				endpoints.ForEach(endpoint => endpoint.Certificate = certificate);
			}

			// Without SSL every endpoint has no certificate and is bound as plain HTTP.
			return endpoints;
		}
	}
}
