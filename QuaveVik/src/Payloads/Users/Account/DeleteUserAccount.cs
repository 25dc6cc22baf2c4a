/*
 * Account deletion request carrying a password and a confirmation flag.
 */
namespace QuaveVik.Payloads.Users.Account
{
	public class DeleteUserAccount
	{
		public string Password { get; set; }
		public bool Delete { get; set; }
	}
}
