/*
 * Backup counts, one for each of four outcomes.
 */
namespace QuaveVik.Payloads.Backups
{
	public class BackupStats
	{
		public int Scheduled { get; set; }
		public int Completed { get; set; }
		public int Canceled { get; set; }
		public int Failed { get; set; }
	}
}
