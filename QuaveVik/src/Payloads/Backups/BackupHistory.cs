/*
 * One past backup run: its name, destination, last run time, status and log text.
 */
using DataAccessLayer.Configuration.Backup;

namespace QuaveVik.Payloads.Backups
{
	public class BackupHistory
	{
		public string Name { get; set; }
		public string Destination { get; set; }
		public DateTime LastRun { get; set; }
		public BackupStatus Status { get; set; }
		public string LogMessage { get; set; }
	}
}
