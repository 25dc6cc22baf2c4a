namespace QuaveVik.Payloads.Server
{
	/// <summary>
	/// Used in both Stats and Live Stats
	/// </summary>
	public class ServerStats
	{
		/// <summary>
		/// Latest statistics snapshot of a server.
		/// </summary>
		public Statistic Latest { get; set; }
	}
}
