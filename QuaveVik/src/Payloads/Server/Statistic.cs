/*
 * Statistics snapshot. CPU and used memory may be null, while the limits and counts are always
 * set.
 */
namespace QuaveVik.Payloads.Server
{
	public class Statistic
	{
		public int? Cpu { get; set; }
		public int? MemoryUsed { get; set; }
		public int MemoryLimit { get; set; }
		public int PlayersOnline { get; set; }
		public int PlayerLimit { get; set; }
		public long StartDate { get; set; }
	}
}
