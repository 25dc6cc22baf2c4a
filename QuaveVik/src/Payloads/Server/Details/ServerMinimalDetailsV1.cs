/*
 * Reduced V1 server payload: the same fields as the minimal shape, with the identifier named Guid.
 */
using Core.Servers;

namespace QuaveVik.Payloads.Server.Details
{
	public class ServerMinimalDetailsV1 : IServerDetailsV1
	{
		public string Guid { get; set; }
		public ServerStatus Status { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public DateTime CreationDate { get; set; }
		public IEnumerable<string> ServerPermissions { get; set; }
	}
}
