/*
 * Backup description keyed by the ID given to the constructor.
 */
using System.Collections.Generic;

namespace QuaveVik.Payloads.Backups
{
	public class BackupDetails
	{
		public Guid BackupId { get; set; }
		public string Name { get; set; }
		public string Destination { get; set; }
		public bool Suspend { get; set; }
		public bool DeleteOldBackups { get; set; }
		/// <summary>
		/// Compression and LastStatus are typed as object, so either can hold any value, including
		/// null. The blacklists have no initializer and stay null until assigned.
		/// </summary>
		public object Compression { get; set; }
		public object LastStatus { get; set; }
		public DateTime CompletedAt { get; set; }
		public List<string> FileBlacklist { get; set; }
		public List<string> FolderBlacklist { get; set; }

		public BackupDetails(Guid backupId)
		{
			BackupId = backupId;
		}
	}
}
