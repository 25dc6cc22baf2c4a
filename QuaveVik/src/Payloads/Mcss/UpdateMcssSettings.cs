/*
 * Settings patch. A null threshold stays apart from a set number.
 */
namespace QuaveVik.Payloads.Mcss
{
	public class UpdateMcssSettings
	{
		public string CustomZipFileFormat { get; set; }
		public int? DeleteOldBackupsThreshold { get; set; }
	}
}
