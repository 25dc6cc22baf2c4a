/*
 * Partial panel settings update. Every field is nullable, so leaving a field null stays apart from
 * setting it to false or 0.
 */
using DataAccessLayer.Configuration.Panel;

namespace QuaveVik.Payloads.Users
{
	public class UpdateUserPanelSettings
	{
		public PanelTheme? PanelTheme { get; set; }
		public int? ServerRefreshRate { get; set; }
		public int? ConsoleRefreshRate { get; set; }
		public int? AmountOfConsoleLines { get; set; }
		public bool? EnableAutomaticConsoleScrolling { get; set; }
		public bool? EnableConsoleChatMode { get; set; }
		public bool? EnableDebugging { get; set; }
	}
}
