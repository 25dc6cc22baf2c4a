/*
 * Single command request aimed at the listed servers.
 */
namespace QuaveVik.Requests
{
	public class MassExecuteCommand : ExecuteCommand
	{
		public IEnumerable<Guid> ServerIds { get; set; }
	}
}
