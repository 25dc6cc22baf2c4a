using DataAccessLayer.Configuration.Program;

namespace QuaveVik.Payloads.Users
{
	/// <summary>
	/// Request body for a new user. CustomServerPermissions starts as an empty dictionary, so it is
	/// never null unless it is set that way.
	/// </summary>
	public class CreateUser
	{
		public string Username { get; set; }
		public string Password { get; set; }
		public string PasswordRepeat { get; set; }
		public bool Enabled { get; set; }
		public bool isAdmin { get; set; }

		public bool HasAccessToAllServers { get; set; }
		public IDictionary<Guid, ServerPermissions> CustomServerPermissions { get; set; } = new Dictionary<Guid, ServerPermissions>();
	}
}
