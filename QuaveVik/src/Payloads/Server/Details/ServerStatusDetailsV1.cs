/*
 * Smallest IServerDetailsV1 shape: the Guid and status only.
 */
using Core.Servers;

namespace QuaveVik.Payloads.Server.Details
{
	public class ServerStatusDetailsV1 : IServerDetailsV1
	{
		public string Guid { get; set; }
		public ServerStatus Status { get; set; }
	}
}
