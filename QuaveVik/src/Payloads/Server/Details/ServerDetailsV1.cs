/*
 * Fullest server payload under IServerDetailsV1. It matches the newer full shape except that the
 * identifier is named Guid and held as text, beside the minimal and status-only V1 shapes.
 */
using Core.Servers;

namespace QuaveVik.Payloads.Server.Details
{
	public class ServerDetailsV1 : IServerDetailsV1
	{
		public string Guid { get; set; }
		public ServerStatus Status { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string PathToFolder { get; set; }
		public string FolderName { get; set; }
		public string Type { get; set; }
		public DateTime CreationDate { get; set; }
		public bool IsSetToAutoStart { get; set; }
		public bool ForceSaveOnStop { get; set; }
		public ServerKeepOnlineSetting KeepOnline { get; set; }
		public int JavaAllocatedMemory { get; set; }
		public string JavaStartupLine { get; set; }
		public IEnumerable<string> ServerPermissions { get; set; }
	}
}
