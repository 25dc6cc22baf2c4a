/*
 * Smallest IServerDetails shape: the server ID and status only.
 */
using Core.Servers;

namespace QuaveVik.Payloads.Server.Details
{
	public class ServerStatusDetails : IServerDetails
	{
		public string ServerId { get; set; }
		public ServerStatus Status { get; set; }
	}
}
