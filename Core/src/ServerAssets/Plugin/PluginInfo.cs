using Core.ServerAssets.Plugin.ConfigYml;
using System.Collections.Generic;

namespace Core.ServerAssets.Plugin
{
    /// <summary>
    /// A plugin file of a server with what its plugin.yml says.
    /// </summary>
    public class PluginInfo
    {
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? Website { get; set; }
        public string? Version { get; set; }
        public string? ApiVersion { get; set; }
        public string? Main { get; set; }
        public string FileName { get; set; }
        public string FileRelativeLocation { get; set; }
        public string FileLocation { get; set; }
        public bool IsEnabled { get; set; }
        public long FileSizeInKiloByte { get; set; }
        public List<string> Authors { get; set; }
        public List<string> Dependencies { get; set; }
        public List<string> SoftDependencies { get; set; }
        public Dictionary<string, PluginCommand> Commands { get; set; }
        public Dictionary<string, PluginPermission> Permissions { get; set; }
    }

    /// <summary>
    /// Outcome of enabling or disabling a plugin file, which renames it.
    /// </summary>
    public class PluginToggleResult
    {
        public bool WasSuccess { get; set; }
        public bool IsEnabled { get; set; }
        public string FileLocation { get; set; }
    }
}
