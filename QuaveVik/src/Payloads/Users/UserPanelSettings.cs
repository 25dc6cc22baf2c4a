/*
 * Stored panel settings with no nullable fields, the filled-in counterpart of
 * UpdateUserPanelSettings, plus a last-modified timestamp.
 */
using DataAccessLayer.Configuration.Panel;

namespace QuaveVik.Payloads.Users
{
	public class UserPanelSettings
	{
		public PanelTheme PanelTheme { get; set; }
		public int ServerRefreshRate { get; set; }
		public int ConsoleRefreshRate { get; set; }
		public int AmountOfConsoleLines { get; set; }
		public bool EnableAutomaticConsoleScrolling { get; set; }
		public bool EnableConsoleChatMode { get; set; }
		public bool EnableDebugging { get; set; }
		public DateTime LastModifiedAt { get; set; }
	}
}
