/*
 * Wraps a single server GUID as a payload.
 */
namespace QuaveVik.Payloads.Server
{
	public class ServerGuid
	{
		public Guid Guid { get; set; }
	}
}
