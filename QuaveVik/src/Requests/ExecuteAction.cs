/*
 * Request body holding one server action.
 */
using QuaveVik.Logic;

namespace QuaveVik.Requests
{
	public class ExecuteAction
	{
		public ServerAction Action { get; set; }
	}
}
