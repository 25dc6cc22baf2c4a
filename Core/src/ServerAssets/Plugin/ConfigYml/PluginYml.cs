/*
 * Holds the fields of a plugin's yml description, and every string and collection gets a non-null
 * default when the object is constructed. GetDistinctAuthors gives the single Author when one is
 * set and otherwise the Authors list.
 */
using System.Collections.Generic;

namespace Core.ServerAssets.Plugin.ConfigYml
{
	public class PluginYml
	{
		public string? Main { get; set; }
		public string? Name { get; set; }
		public string? Version { get; set; }
		public string? Description { get; set; }
		public string? ApiVersion { get; set; }
		public string? Author { get; set; }
		public string? Website { get; set; }
		public string? Prefix { get; set; }
		public List<string> Authors { get; set; }
		public List<string> Depend { get; set; }
		public List<string> SoftDepend { get; set; }
		public Dictionary<string, PluginCommand> Commands { get; set; }
		public Dictionary<string, PluginPermission> Permissions { get; set; }

		public PluginYml()
		{
			// Here so never null.
			this.Main = "";
			this.Name = "";
			this.Version = "";
			// Description is the only field with a non-empty default text.
			this.Description = "No description provided.";
			this.ApiVersion = "";
			this.Author = "";
			this.Website = "";
			this.Prefix = "";

			this.Authors = new List<string>();
			this.Depend = new List<string>();
			this.SoftDepend = new List<string>();
			this.Commands = new Dictionary<string, PluginCommand>();
			this.Permissions = new Dictionary<string, PluginPermission>();
		}

		public List<string> GetDistinctAuthors()
		{
			// A non-empty Author wins even if Authors also has entries. The list returned in the
			// other case is this object's own Authors list, not a copy.
			if (string.IsNullOrEmpty(this.Author))
				return this.Authors;

			return new List<string>() { Author };
		}
	}
}
