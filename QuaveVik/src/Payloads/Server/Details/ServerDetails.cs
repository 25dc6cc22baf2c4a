/*
 * Fullest server payload under IServerDetails, which the minimal and status-only shapes also
 * implement. It adds folder, type, startup, memory and keep-online settings, and ServerId is held
 * as text.
 */
using Core.Servers;

namespace QuaveVik.Payloads.Server.Details
{
	public class ServerDetails : IServerDetails
	{
		public string ServerId { get; set; }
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
