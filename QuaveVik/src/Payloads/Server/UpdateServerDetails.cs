/*
 * Partial server update. Each nullable field leaves null apart from an explicit value.
 */
using DataAccessLayer.Configuration.Server;

namespace QuaveVik.Payloads.Server
{
	public class UpdateServerDetails
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public bool? IsSetToAutoStart { get; set; }
		public bool? ForceSaveOnStop { get; set; }
		public int? JavaAllocatedMemory { get; set; }
		public ServerKeepOnlineSetting? KeepOnline { get; set; }
	}
}
