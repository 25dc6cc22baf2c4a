/*
 * Request body holding one console command.
 */
namespace QuaveVik.Requests
{
	public class ExecuteCommand
	{
		public string Command { get; set; }
	}
}
