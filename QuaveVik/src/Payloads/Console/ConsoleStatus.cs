/*
 * Console state holding a single outdated flag.
 */
namespace QuaveVik.Payloads.Console
{
	public class ConsoleStatus
	{
		public bool IsOutdated { get; set; }
	}
}
