/*
 * Multi-command request aimed at the listed servers.
 */
namespace QuaveVik.Requests
{
	public class MassExecuteCommands : ExecuteCommands
	{
		public IEnumerable<Guid> ServerIds { get; set; }
	}
}
