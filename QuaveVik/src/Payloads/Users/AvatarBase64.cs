/*
 * Avatar payload holding the image as a string.
 */
namespace QuaveVik.Payloads.Users
{
	public class AvatarBase64
	{
		public string Image { get; set; }
	}
}
