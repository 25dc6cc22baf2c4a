/*
 * Login credentials. IsInvalid is true if either field is null or empty, and IsValid negates it.
 */
namespace QuaveVik.Requests
{
	public class LoginDetails
	{
		public string Username { get; set; }
		public string Password { get; set; }

		public bool IsInvalid() => string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password);

		public bool IsValid() => !IsInvalid();
	}
}
