/*
 * The root object of the stored configuration, grouping program settings, saved commands and
 * custom server types; each part starts as a new instance or an empty list, so a fresh config has
 * no nulls.
 */
using DataAccessLayer.Configuration.Program;
using DataAccessLayer.Configuration.Server;

namespace DataAccessLayer
{
    /// <summary>
    /// The content of resources/mcss_config.json.
    /// </summary>
    public class AppConfig
    {
        public McssConfig McssConfig { get; set; } = new();
        public List<SavedCommandConfig> SavedCommands { get; set; } = new();
        public List<ServerTypeConfig> ServerTypes { get; set; } = new();
    }
}
