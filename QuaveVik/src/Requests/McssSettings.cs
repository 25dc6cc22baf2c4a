/*
 * Settings request with every value, the threshold included, held as text.
 */
namespace QuaveVik.Requests
{
	public class McssSettings
	{
		public string ZipFileFormat { get; set; }
		public string DeleteOldBackupsThreshold { get; set; }

		public string Test { get; set; }
	}
}
