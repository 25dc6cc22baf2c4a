/*
 * User payload with its flags and timestamps. Per-server permissions start as an empty dictionary,
 * so a user with none reads empty rather than null.
 */
using DataAccessLayer.Configuration.Program;

namespace QuaveVik.Payloads.Users
{
	public class UserDetails
	{
		public Guid UserId { get; set; }
		public string Username { get; set; }
		public bool Enabled { get; set; }
		public bool IsAdmin { get; set; }
		public bool HasAccessToAllServers { get; set; }
		public DateTime CreatedAt { get; set; }
		public DateTime LastModifiedAt { get; set; }
		public IDictionary<Guid, ServerPermissions> CustomServerPermissions { get; set; } = new Dictionary<Guid, ServerPermissions>();
	}
}
