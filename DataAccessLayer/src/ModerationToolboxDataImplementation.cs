using Core.Configuration;
using DataAccessLayer.Utils;

namespace DataAccessLayer
{
    /// <summary>
    /// The ops, ban and whitelist files of one server. Bedrock servers keep ops in
    /// permissions.json and the whitelist in allowlist.json and have no ban files.
    /// </summary>
    public class ModerationToolboxDataImplementation
    {
        private readonly string _serverPath;

        public ModerationToolboxDataImplementation(string serverPath)
        {
            _serverPath = serverPath;
        }

        public bool SaveFile(string content, string serverPath, ConfigFile configFile, bool isBedrock)
        {
            string fileName = GetFileName(configFile, isBedrock);
            return fileName != null && FileSystemHelper.SaveFile(serverPath, fileName, content);
        }

        /// <summary>
        /// The file's JSON, or "" when the server has no such file.
        /// </summary>
        public string ReadFromConfigFile(ConfigFile configFile, bool isBedrock)
        {
            string fileName = GetFileName(configFile, isBedrock);
            string path = fileName == null ? null : Path.Combine(_serverPath, fileName);
            return path != null && File.Exists(path) ? FileSystemHelper.ReadFile(path) : "";
        }

        private static string GetFileName(ConfigFile configFile, bool isBedrock)
        {
            return configFile switch
            {
                ConfigFile.Ops => isBedrock ? "permissions.json" : "ops.json",
                ConfigFile.WhitelistedPlayers => isBedrock ? "allowlist.json" : "whitelist.json",
                ConfigFile.BannedPlayers when !isBedrock => "banned-players.json",
                ConfigFile.BannedIps when !isBedrock => "banned-ips.json",
                _ => null
            };
        }
    }
}
