/*
 * Request body holding several console commands.
 */
namespace QuaveVik.Requests
{
	public class ExecuteCommands
	{
		public IEnumerable<string> Commands { get; set; }
	}
}
