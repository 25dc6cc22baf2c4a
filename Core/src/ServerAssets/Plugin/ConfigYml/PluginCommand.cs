using System.Collections.Generic;

namespace Core.ServerAssets.Plugin.ConfigYml
{
	/// <summary>
	/// A command entry of plugin.yml.
	/// </summary>
	public class PluginCommand
	{
		public string? Description { get; set; }
		public string? Usage { get; set; }
		public string? Permission { get; set; }
		public List<string> Aliases { get; set; } = new();
	}

	/// <summary>
	/// A permission entry of plugin.yml.
	/// </summary>
	public class PluginPermission
	{
		public string? Description { get; set; }
		public string? Default { get; set; }
	}
}
