/*
 * Server tally payload. The constructor sets Count to zero.
 */
namespace QuaveVik.Payloads.Server
{
	public class ServerCount
	{
		public int Count { get; set; }

		public ServerCount()
		{
			Count = 0;
		}
	}
}
