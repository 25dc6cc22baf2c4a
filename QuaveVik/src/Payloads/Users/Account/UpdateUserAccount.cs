namespace QuaveVik.Payloads.Users.Account
{
	/// <summary>
	/// Password change request for the user's own account.
	/// </summary>
	public class UpdateUserAccount
	{
		// Only allow password changes, changing the username is not allowed to avoid issues with already logged in users using the old username.
		public string Password { get; set; }
		/// <summary>
		/// NewPasswordRepeat accompanies NewPassword for confirmation.
		/// </summary>
		public string NewPassword { get; set; }
		public string NewPasswordRepeat { get; set; }
	}
}
