/*
 * Request body for creating a backup, with an option to run it right away.
 */
using DataAccessLayer.Configuration.Backup;

namespace QuaveVik.Payloads.Backups
{
	public class CreateBackup
	{
		public string Name { get; set; }
		public string Destination { get; set; }
		public bool Suspend { get; set; }

		public bool RunBackupAfterCreation { get; set; }

		public bool DeleteOldBackups { get; set; }
		public BackupCompression Compression { get; set; }

		public List<string> FileBlacklist { get; set; }
		public List<string> FolderBlacklist { get; set; }

		public CreateBackup()
		{
			// Both blacklists start out empty, so a caller that never sets them gets empty lists,
			// not null.
			FileBlacklist = new();
			FolderBlacklist = new();
		}
	}
}
