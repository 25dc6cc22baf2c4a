using System.Net;
using System.Security.Cryptography.X509Certificates;


namespace QuaveVik.Networking
{
	/// <summary>
	/// One address and port to bind, with an optional certificate for HTTPS.
	/// </summary>
	public class Endpoint
	{
		public IPAddress IPAddress { get; set; }

		public ushort Port { get; set; }

		public X509Certificate2? Certificate { get; set; }

		/// <summary>
		/// Instantiate a simple endpoint definition
		/// </summary>
		/// <param name="ipAddress"></param>
		/// <param name="port"></param>
		public Endpoint(string ipAddress, ushort port)
		{
			// Parse throws on an invalid address string, so a bad value fails here rather than at
			// binding.
			IPAddress = System.Net.IPAddress.Parse(ipAddress);
			Port = port;
		}

		/// <summary>
		/// Instantiate a simple endpoint definition with a certificate
		/// </summary>
		/// <param name="ipAddress"></param>
		/// <param name="port"></param>
		/// <param name="certificate"></param>
		public Endpoint(string ipAddress, ushort port, X509Certificate2 certificate) : this(ipAddress, port)
		{
			Certificate = certificate;
		}

		/// <summary>
		/// Determine if this <c>Endpoint</c> has a <c>Certificate</c>
		/// </summary>
		/// <returns>A <c>bool</c></returns>
		public bool HasCertificate()
		{
			return Certificate != null;
		}


	}
}
