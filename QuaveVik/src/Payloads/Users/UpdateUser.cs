using DataAccessLayer.Configuration.Program;

namespace QuaveVik.Payloads.Users
{
	/// <summary>
	/// User update request; nullable fields let a client leave a value unchanged.
	/// </summary>
	public class UpdateUser
	{
		// Only allow password changes, changing the username is not allowed to avoid issues with already logged in users using the old username.
		public string Password { get; set; }
		public string PasswordRepeat { get; set; }
		public bool? Enabled { get; set; }
		/// <summary>
		/// Not nullable, so an omitted value reads as false.
		/// </summary>
		public bool IsAdmin { get; set; }

		public bool? HasAccessToAllServers { get; set; }
		/// <summary>
		/// Starts empty, so a missing permission map never deserializes as null.
		/// </summary>
		public IDictionary<Guid, ServerPermissions> CustomServerPermissions { get; set; } = new Dictionary<Guid, ServerPermissions>();
	}
}
