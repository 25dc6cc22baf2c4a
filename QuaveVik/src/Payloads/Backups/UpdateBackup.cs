/*
 * Partial backup update. The nullable flags and compression leave null apart from a real value,
 * and the strings and lists stay null when unset.
 */
using DataAccessLayer.Configuration.Backup;

using System.Collections.Generic;

namespace QuaveVik.Payloads.Backups
{
	public class UpdateBackup
	{
		public string Name { get; set; }
		public string Destination { get; set; }
		public bool? Suspend { get; set; }

		public bool? DeleteOldBackups { get; set; }
		public BackupCompression? Compression { get; set; }

		public List<string> FileBlacklist { get; set; }
		public List<string> FolderBlacklist { get; set; }
	}
}
