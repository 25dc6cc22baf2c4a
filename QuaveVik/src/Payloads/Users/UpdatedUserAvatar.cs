/*
 * Returns the GUID that identifies the updated avatar.
 */
namespace QuaveVik.Payloads.Users
{
	public class UpdatedUserAvatar
	{
		public Guid AvatarIdentifier { get; set; }
	}
}
