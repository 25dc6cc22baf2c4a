/*
 * Response for a successful login. Success is init-only, so it can be set only while the object is
 * built.
 */
using QuaveVik.Logic;

namespace QuaveVik.Payloads
{
	public class AuthSuccess : IAuthResponse
	{
		public bool Success { get; init; }

		public Guid UserId { get; set; }

		public string SharedAccessSignature { get; set; }

		public string Username { get; set; }

		public long UserJoinDate { get; set; }

		public string ApiKey { get; set; }

		public bool IsAdmin { get; set; }
	}
}
